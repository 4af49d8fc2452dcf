/*
 * Holds one shared PlaceholderCreator per token key, built once in the static constructor, so
 * callers reuse the same braced token, such as "{levelPrice}", instead of formatting it each time.
 */
using EVDELIX.Common.ComponentModel;

namespace EVDELIX.Common
{
    internal static class Placeholders
    {
        /// <summary>
        /// These readonly fields are assigned only in the static constructor, which runs before any
        /// of them is first read, so none is null when used.
        /// </summary>
        public static readonly PlaceholderCreator
            Name,
            DataSeries,
            Value,
            Condition,
            Workspace,
            Session,
            Instrument,
            Price,
            PriceNumber,
            Distance,
            LevelId,
            LevelCaption,
            LevelPrice,
            LevelPriceNumber,
            LevelFile,
            LevelStart,
            LevelEnd,
            LevelWorkspace,
            SyroVexDate,
            SyroVexValue,
            SyroVexType;
        static Placeholders()
        {
            // Every key here is non-empty, so none of these constructors throws the
            // ArgumentException.
            Name = new PlaceholderCreator("name");
            DataSeries = new PlaceholderCreator("dataSeries");
            Value = new PlaceholderCreator("value");
            Condition = new PlaceholderCreator("condition");
            Workspace = new PlaceholderCreator("workspace");
            Session = new PlaceholderCreator("session");
            Instrument = new PlaceholderCreator("instrument");
            Price = new PlaceholderCreator("price");
            PriceNumber = new PlaceholderCreator("priceNumber");
            Distance = new PlaceholderCreator("distance");
            LevelId = new PlaceholderCreator("levelId");
            LevelCaption = new PlaceholderCreator("levelCaption");
            LevelPrice = new PlaceholderCreator("levelPrice");
            LevelPriceNumber = new PlaceholderCreator("levelPriceNumber");
            LevelFile = new PlaceholderCreator("levelFile");
            LevelStart = new PlaceholderCreator("levelStart");
            LevelEnd = new PlaceholderCreator("levelEnd");
            LevelWorkspace = new PlaceholderCreator("levelWorkspace");
            // The key text here differs from the field name, so the token is "{bbDate}", not
            // "{syroVexDate}".
            SyroVexDate = new PlaceholderCreator("bbDate");
            SyroVexValue = new PlaceholderCreator("bbValue");
            SyroVexType = new PlaceholderCreator("bbType");
        }
    }
}
