// Stand-in for the outside library Sharp4NT8 (not served by any registry): only the named debug
// message lookup that the project calls, with a short text per key.
namespace Sharp4NT8.Lib.GlobalLib
{
    public static class Constants
    {
        public static class LoadStrings
        {
            public enum Type
            {
                Engine_NewSessionStart,
                Engine_NewSessionEnd,
                Engine_Calculating,
                Engine_Totalities,
            }

            public static object GetString(Type type)
            {
                switch (type)
                {
                    case Type.Engine_NewSessionStart: return "Engine: new session start";
                    case Type.Engine_NewSessionEnd: return "Engine: new session end";
                    case Type.Engine_Calculating: return "Engine: calculating";
                    default: return "Engine: totalities";
                }
            }
        }
    }
}
