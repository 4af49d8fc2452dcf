/*
 * Keeps one in-memory registry of custom price levels, grouped by instrument, and moves it to and
 * from XML files in the custom levels folder. Loading empties the registry and the file sets,
 * reads every XML file, stamps each level with the name of the file it came from and adds it.
 * Adding or removing a level, or any Changed event a level raises, marks that level's file as
 * changed. Saving regroups the registry by file name, writes each changed file that still has
 * levels and deletes each changed file that has none. Subscribers hear about each change through
 * Changed, except during a load, which ends with a single NeedsReload. The template methods copy a
 * level's appearance and alerts to and from one standalone XML file.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Collections;

using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;

using Placeholders = EVDELIX.Common.Placeholders;

#endregion

namespace EVDELIX.Common.CustomLevel
{
    /// <summary>
    /// Signature of the Changed event; subscribers get only the status, not which level or file
    /// changed.
    /// </summary>
    internal delegate void CustomLevelsChangedEventHandler(CustomLevelChangeStatus status);

    internal partial class CustomLevelManager : LoggableObjectBase
    {

        #region Members

        /// <summary>
        /// Held for the whole of a load or a save, so the two never work on the files at the same
        /// time; LoadFile takes it again inside a load, which the reentrant C# lock allows on the
        /// same thread.
        /// </summary>
        private object xmlFilesLocker = new object();
        /// <summary>
        /// True from the start to the end of LoadAllLevelsFromXml; while set, level notifications
        /// still mark files as changed but do not raise Changed.
        /// </summary>
        private bool isLoading = false;

        private HashSet<string> loadedFiles = new HashSet<string>();             // The complete file paths of the xml files that have been loaded
        private HashSet<string> loadedFileNames = new HashSet<string>();         // The file names of the xml files that have been loaded
        /// <summary>
        /// Entries are file names without the .xml extension, relative to the custom levels folder,
        /// the same key SaveAllLevelsToXml turns back into a path.
        /// </summary>
        private HashSet<string> changedFiles = new HashSet<string>();            // The file names of the xml files which contain changed levels

        /// <summary>
        /// Dictionary with instruments as keys and a list with custom levels as values.
        /// All loaded levels from all files are in this dictionary.
        /// </summary>
        private Dictionary<string, List<CustomLevelBase>> customLevels = new Dictionary<string, List<CustomLevelBase>>();

        /// <summary>
        /// Backing field of MovingLevel; the setter keeps the level's IsMoving flag in step with
        /// it.
        /// </summary>
        private ChartLevel movingLevel;

        #endregion

        #region Events

        /// <summary>
        /// Event raised when any custom levels or alerts change.
        /// </summary>
        public event CustomLevelsChangedEventHandler Changed;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets which custom level is currently moving on the chart.
        /// This property is used to display the correct dashed line, when a level is moving.
        /// </summary>
        internal ChartLevel MovingLevel
        {
            get => movingLevel;

            set
            {
                // Assigning the level that is already moving returns here, so its IsMoving flag is
                // left alone.
                if (value == movingLevel)
                    return;

                if (value != null)
                {
                    movingLevel = value;
                    movingLevel.IsMoving = true;
                }
                else
                {
                    // Clearing the property resets the flag on the level that was moving, if there
                    // was one, before forgetting it.
                    if (movingLevel != null)
                        movingLevel.IsMoving = false;

                    movingLevel = null;
                }
            }
        }

        internal object MovingLevelIndicator = null;

        internal int MovingLevelUnderCursorIndex = -1;

        /// <summary>
        /// Gets all loaded file paths.
        /// </summary>
        public string[] LoadedFiles => loadedFiles.ToArray();

        /// <summary>
        /// Gets all loaded file names.
        /// </summary>
        public string[] LoadedFileNames => loadedFileNames.ToArray();

        /// <summary>
        /// Gets all changed xml files.
        /// </summary>
        public string[] ChangedFiles => changedFiles.ToArray();
        #endregion

        #region Methods

        #region Singleton

        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static CustomLevelManager instance = null;

        /// <summary>
        /// Gets the singleton instance of <see cref="CustomLevelManager"/>.
        /// </summary>
        public static CustomLevelManager Instance
        {
            get
            {
                // The first caller creates the instance; every later read returns that same
                // object.
                if (instance == null)
                {
                    instance = new CustomLevelManager();
                }

                return instance;
            }
        }

        #endregion

        #region Add, Remove & LevelChanged

        /// <summary>
        /// Register as file as changed, to save it when changes are saved.
        /// </summary>
        public void RegisterChangedFile(string fileName)
        {
            // The set itself serves as the lock object, the same one SaveAllLevelsToXml and
            // LoadAllLevelsFromXml lock before they read or clear it.
            lock (changedFiles)
            {
                // Because this is a set, registering the same name twice keeps a single entry.
                changedFiles.Add(fileName);
            }
        }

        /// <summary>
        /// No longer registers a file as changed (f.ex. when it gets deleted).
        /// </summary>
        public void UnregisterChangedFile(string fileName)
        {
            lock (changedFiles)
            {
                changedFiles.Remove(fileName);
            }
        }

        /// <summary>
        /// Adds a custom level to the manager.
        /// </summary>
        public void Add(CustomLevelBase level, bool notify = true)
        {

            // A null level is ignored and no event is raised.
            if(level == null)
                return;

            lock (customLevels)
            {
                // The first level for an instrument creates that instrument's list.
                if (!customLevels.ContainsKey(level.Instrument))
                    customLevels.Add(level.Instrument, new List<CustomLevelBase>());

                // A level already in the list, as judged by List.Contains, is neither registered
                // nor added again, and no event fires.
                if (customLevels[level.Instrument].Contains(level))
                    return;

                // Register subscribes this manager to the level's Changed event and calls Update
                // on it, both while the lock is held.
                Register(level);
                customLevels[level.Instrument].Add(level);

                // If a custom level gets added by code, it is marked as changed. There must be a better
                // solution to fix this, but it seems to work.
                RegisterChangedFile(level.FileName);
            }

            // The notification goes out after the lock is released; LoadFile passes false so
            // levels read from files are added silently.
            if (notify)
                OnLevelChangedHandler(level, CustomLevelChangeStatus.NeedsReload);
        }

        /// <summary>
        /// Removes a custom level from the manager.
        /// </summary>
        public void Remove(CustomLevelBase level, bool notify = true)
        {
            if (level == null)
                return;

            lock (customLevels)
            {
                // For an instrument with no list, nothing is removed or marked, yet with notify
                // set NeedsReload is still raised; a level missing from an existing list returns
                // with no event at all.
                if (customLevels.ContainsKey(level.Instrument))
                {
                    if (!customLevels[level.Instrument].Contains(level))
                        return;

                    // Unsubscribing first stops later edits to the removed level from marking its
                    // file changed or raising Changed.
                    Unregister(level);
                    customLevels[level.Instrument].Remove(level);

                    // An instrument whose last level is removed is dropped from the dictionary, so
                    // the Filter methods take their early return for it.
                    if (customLevels[level.Instrument].Count == 0)
                        customLevels.Remove(level.Instrument);
                    
                    // Marking the file is what makes SaveAllLevelsToXml rewrite it, or delete it
                    // when no level with that file name remains.
                    RegisterChangedFile(level.FileName);
                }
            }

            if (notify)
                OnLevelChangedHandler(level, CustomLevelChangeStatus.NeedsReload);
        }

        /// <summary>
        /// Callback for when a custom level has changed.
        /// </summary>
        public void LevelChanged(CustomLevelBase level)
        {
            // Lets code outside the level report a change; the file is marked changed and, unless
            // a load is running, Changed fires with NeedsReload.
            RegisterChangedFile(level.FileName);
            OnLevelChangedHandler(level, CustomLevelChangeStatus.NeedsReload);
        }
        #endregion

        #region Register & Unregister Events
        private void Register(CustomLevelBase level)
        {
            // A new delegate for the same method and target compares equal to the one added here,
            // which is why Unregister can remove it by creating another.
            level.Changed += new CustomLevelChangedEventHandler(OnLevelChangedHandler);
            // Update runs on every level added, including each one read from a file during a load.
            level.Update();
        }

        private void Unregister(CustomLevelBase level)
        {
            level.Changed -= new CustomLevelChangedEventHandler(OnLevelChangedHandler);
        }

        private void OnLevelChangedHandler(CustomLevelBase sender, CustomLevelChangeStatus status)
        {
            // Null senders are dropped before any file name is read.
            if (sender == null)
                return;

            // Status Nothing means nothing needs saving, so the file is only marked changed for other
            // statuses.
            if (status != CustomLevelChangeStatus.Nothing)
                RegisterChangedFile(sender.FileName);

            // During a load the file is still marked, but the event waits for the one NeedsReload
            // raised at the end of LoadAllLevelsFromXml.
            if (!isLoading)
                callChangedEvent(status);
        }

        private void callChangedEvent(CustomLevelChangeStatus status)
        {
            // Runs the subscribers on the calling thread; with no subscribers nothing happens.
            Changed?.Invoke(status);
        }
        #endregion

        #region Convert custom levels
        /// <summary>
        /// Builds a new ChartLevel from a SyroVexLevel, placed in the default custom levels file
        /// and the active workspace, with an empty LevelId and the source's Guid, instrument,
        /// price, times and zone range.
        /// </summary>
        public ChartLevel ConvertSyroVexLevelToChartLevel(SyroVexLevel bbLevel)
        {
            if (bbLevel == null)
                return null;

            var chartLevel = new ChartLevel();
            chartLevel.LevelId = "";
            chartLevel.Guid = bbLevel.Guid;
            chartLevel.Instrument = bbLevel.Instrument;
            chartLevel.Price = bbLevel.Price;
            chartLevel.Workspace = NTUtil.GetActiveWorkspaceName();
            chartLevel.FileName = Constants.Default_CustomLevelsFile;
            chartLevel.StartTime = bbLevel.StartTime;
            chartLevel.EndTime = bbLevel.EndTime;
            chartLevel.ZoneRangeLower = bbLevel.ZoneRangeLower;
            chartLevel.ZoneRangeUpper = bbLevel.ZoneRangeUpper;

            // The caption text has its SyroVex placeholders replaced by the level's BidAskType,
            // its Value and the short date of its start time; the caption position is kept.
            chartLevel.Caption = new CustomLevelCaption(Placeholder.Replace(bbLevel.Caption.Text, new Placeholder[]
                {
                    Placeholders.SyroVexType.Create(bbLevel.BidAskType),
                    Placeholders.SyroVexValue.Create(bbLevel.Value),
                    Placeholders.SyroVexDate.Create(bbLevel.StartTime.Date.ToShortDateString())
                }), bbLevel.Caption.Position);
            chartLevel.Line = bbLevel.Line;

			// Each alert is wrapped in a new CustomLevelAlert built from it and added through
			// AddAlert.
			foreach (var alert in bbLevel.Alerts)
                chartLevel.AddAlert(new CustomLevelAlert(alert));

            return chartLevel;
        }

        #endregion

        #region Custom levels

        #region Filter custom levels

        /// <summary>
        /// Returns the levels of one instrument that pass the level's own Filter with no LevelId;
        /// the result is a new array, so callers can enumerate it after the lock is released.
        /// </summary>
        public CustomLevelBase[] Filter(string instrument, string workspace = "")
        {
            if (string.IsNullOrEmpty(instrument))
                return new ChartLevel[0];

            lock (customLevels)
            {
                if (!customLevels.ContainsKey(instrument))
                    return new CustomLevelBase[0];

                var levelsForInstrument = customLevels[instrument]
                    .Where(level => level.Filter(instrument, null, workspace))
                    .ToArray();

                return levelsForInstrument;
            }
        }

        /// <summary>
        /// Same as the overload above, narrowed to one LevelType; the type is checked first, so the
        /// level's Filter runs only for matching types.
        /// </summary>
        public CustomLevelBase[] Filter(LevelType type, string instrument, string workspace = "")
        {
            if (string.IsNullOrEmpty(instrument))
                return new CustomLevelBase[0];

            lock (customLevels)
            {
                if (!customLevels.ContainsKey(instrument))
                    return new CustomLevelBase[0];

                var levelsForInstrument = customLevels[instrument]
                    .Where(level => level.Type == type && level.Filter(instrument, null, workspace))
                    .ToArray();

                return levelsForInstrument;
            }
        }

        /// <summary>
        /// Both an instrument and a LevelId are required; if either is null or empty, an empty
        /// array comes back without taking the lock.
        /// </summary>
        public CustomLevelBase[] FilterByLevelId(string instrument, string levelId, string workspace = "")
        {
            if (string.IsNullOrEmpty(instrument) || string.IsNullOrEmpty(levelId))
                return new CustomLevelBase[0];

            lock (customLevels)
            {
                if (!customLevels.ContainsKey(instrument))
                    return new CustomLevelBase[0];


                var levelsForInstrument = customLevels[instrument]
                    .Where(level => level.Filter(instrument, levelId, workspace))
                    .ToArray();

                return levelsForInstrument;
            }
        }

        /// <summary>
        /// Combines the LevelType check with the LevelId filter.
        /// </summary>
        public CustomLevelBase[] FilterByLevelId(LevelType type, string instrument, string levelId, string workspace = "")
        {
            if (string.IsNullOrEmpty(instrument) || string.IsNullOrEmpty(levelId))
                return new CustomLevelBase[0];

            lock (customLevels)
            {
                if (!customLevels.ContainsKey(instrument))
                    return new CustomLevelBase[0];

                var levelsForInstrument = customLevels[instrument]
                    .Where(level => level.Type == type && level.Filter(instrument, levelId, workspace))
                    .ToArray();

                return levelsForInstrument;
            }
        }

        #endregion

        #region Check alerts

        /// <summary>
        /// Asks each given level to check its alerts at this price and gathers what they return
        /// with AddUnique into one array; a null engine or a null or empty collection gives an
        /// empty array without checking any level.
        /// </summary>
        public CustomLevelAlert[] CheckAlerts(IEngine engine, double price, ICollection<CustomLevelBase> levels)
        {
            if (engine == null || levels == null || levels.Count == 0)
                return new CustomLevelAlert[0];

            var triggeredAlerts = new List<CustomLevelAlert>();

            foreach (var level in levels)
            {
                triggeredAlerts.AddUnique(level.CheckAlerts(engine, price));
            }

            return triggeredAlerts.ToArray();
        }
        #endregion        

        #endregion

        #region Load & Save

        #region Save
        /// <summary>
        /// Saves the changed files to xml. Changed files that don't have a corresponding level 
        /// for them anymore get DELETED.
        /// </summary>
        public void SaveAllLevelsToXml()
        {
            // Locks nest as xmlFilesLocker, then customLevels, then changedFiles; Add, Remove and
            // a load take customLevels before changedFiles as well, so the shown methods keep one
            // order.
            lock (xmlFilesLocker)
            {
                // One serializer for the whole save; every file is written as a CustomLevelBase
                // array, the same type LoadFile reads back.
                var serializer = new XmlSerializer(typeof(CustomLevelBase[]));

                try
                {
                    lock (customLevels)
                    {
                        // Regroups the registry from instrument to file name; for example, ES
                        // levels in files A and B plus one NQ level in A give A with the ES and NQ
                        // levels and B with one ES level.
                        Dictionary<string, List<CustomLevelBase>> filesAndLevels = new Dictionary<string, List<CustomLevelBase>>();

                        foreach (var levels in customLevels.Values)
                        {
                            foreach (var level in levels)
                            {
                                if (!filesAndLevels.ContainsKey(level.FileName))
                                    filesAndLevels.Add(level.FileName, new List<CustomLevelBase>());

                                filesAndLevels[level.FileName].Add(level);
                            }
                        }


                        lock (changedFiles)
                        {
                            // Changed files that still contain levels get saved,
                            // changed files without levels get deleted.
                            var unsavedFiles = new List<string>();
                            // Each changed name has one of two outcomes: it still owns levels and
                            // is queued for writing, or it owns none and its XML file is deleted.
                            foreach (var changedFile in changedFiles)
                            {
                                if (filesAndLevels.Keys.Contains(changedFile))
                                {
                                    unsavedFiles.Add(changedFile);
                                    continue;
                                }

                                _WriteDebugAndPrint($"The file {changedFile} is part of the xml files to save, but has been removed. Excluding it from being saved.", Features.FeatureDetail.CustomLevel, PrintTo.OutputTab1);
                                // The path is rebuilt by adding .xml to the name under the custom
                                // levels folder, the inverse of how LoadFile derives the name.
                                File.Delete(VariousUtil.GetPath(Constants.Path_CustomLevels, changedFile + ".xml"));
                            }

                            // Save each changed file
                            foreach (var fileName in filesAndLevels.Keys)
                            {
                                // Files that hold levels but were not marked changed are not
                                // rewritten.
                                if (!unsavedFiles.Contains(fileName))
                                    continue;

                                // An empty group is skipped unless it is the default file.
                                if (filesAndLevels[fileName].Count == 0 && fileName != Constants.Default_CustomLevelsFile)
                                    continue;

                                try
                                {
                                    var file = VariousUtil.GetPath(Constants.Path_CustomLevels, fileName + ".xml");

                                    _WriteDebugAndPrint($"Saving file {fileName}", Features.FeatureDetail.CustomLevel, PrintTo.OutputTab1);

                                    // StreamWriter overwrites any existing file at that path.
                                    using (TextWriter writer = new StreamWriter(file))
                                    {
                                        serializer.Serialize(writer, filesAndLevels[fileName].ToArray());
                                        writer.Close();
                                    }

                                    // The file was saved
                                    unsavedFiles.Remove(fileName);
                                    _WriteDebugAndPrint($"Saved {fileName} [{filesAndLevels[fileName].Count()} levels].", Features.FeatureDetail.CustomLevel, PrintTo.OutputTab1);
                                }
                                catch (Exception ex)
                                {
                                    // A failed write is logged and the loop moves on to the next
                                    // file; the name stays in unsavedFiles.
                                    _WriteError($"An error occurred while writing the file {fileName}: {ex.Message}");
                                }
                            }

                            // All changes are cleared here, then any names still in unsavedFiles,
                            // the files whose write threw, are given back to changedFiles through
                            // SetValues, so a later save writes them again.
                            changedFiles.Clear();

                            if (unsavedFiles.Count() > 0)
                            {
                                _WriteWarning($"{unsavedFiles.Count()} non-existing files were registered as changed. They have been removed from the changes list. Their name was: {String.Join(", ", unsavedFiles)}");
                                changedFiles.SetValues(unsavedFiles);
                            }
                                
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any other exception, such as a failed delete, is logged and ends the save;
                    // if it happens before Clear, changedFiles keeps all its entries.
                    _WriteError(ex, "");
                    return;
                }
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads all custom levels from the xml files in the custom levels folder.
        /// </summary>
        public void LoadAllLevelsFromXml(string source = "")
        {
            // Set before taking any lock so that events raised by levels while files are read do
            // not fire Changed.
            isLoading = true;

            lock (xmlFilesLocker)
            {
                // The three file sets are emptied first; each level added below marks its file
                // changed again through Add, so after a load every file that held levels is listed
                // as changed.
                lock (loadedFiles)
                {
                    loadedFiles.Clear();
                }

                lock (loadedFileNames)
                {
                    loadedFileNames.Clear();
                }

                lock (changedFiles)
                {
                    changedFiles.Clear();
                }

                _WriteLog($"Loading custom levels {source}.", Features.FeatureDetail.None);

                lock (customLevels)
                {
                    // Emptying the registry makes a load replace every level in memory rather than
                    // merge with it.
                    customLevels.Clear();
                    int loadedFilesCount = 0;
                    List<string> failedToLoadFiles = new List<string>();

                    try
                    {
                        var serializer = new XmlSerializer(typeof(CustomLevelBase[]));
                        // Searches subfolders too; with a three-letter extension in the pattern,
                        // GetFiles also matches longer extensions that begin with .xml, which the
                        // extension check below drops.
                        foreach (var filePath in Directory.GetFiles(VariousUtil.GetPath(Constants.Path_CustomLevels, ""), "*.xml",
                                                                                        SearchOption.AllDirectories))
                        {
                            if (Path.GetExtension(filePath.ToLower()) != ".xml")
                                continue;

                            // A file that fails to read, or whose path the name pattern in
                            // LoadFile does not match, is named in the warning below without
                            // stopping the others; a file with no levels still counts as loaded.
                            if (LoadFile(filePath, serializer))
                                loadedFilesCount++;
                            else
                                failedToLoadFiles.Add(Path.GetFileNameWithoutExtension(filePath));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged without being rethrown, so the counts, the warnings and the final
                        // Changed event still run.
                        _WriteError(ex, "");
                    }

                    int allLevelsCount = customLevels.Sum(x => x.Value.Count);
                    if (allLevelsCount == 0)
                    {
                        _WriteLog($"No custom levels loaded.", Features.FeatureDetail.None);
                    }
                    else
                    {
                        _WriteLog($"Sucessfully loaded {allLevelsCount} custom levels from {loadedFilesCount} files.", Features.FeatureDetail.None);

                        foreach (var levelGroup in customLevels)
                        {
                            _WriteDebugAndPrint($"{levelGroup.Key} has {levelGroup.Value.Count} loaded levels", Features.FeatureDetail.CustomLevel, PrintTo.OutputTab1);
                        }
                    }

                    // show a message if some files could not be loaded
                    if (failedToLoadFiles.Count() > 0)
                    {
                        _WriteWarning($"{failedToLoadFiles.Count()} files could not be loaded, because they have a malformed xml file structure. Please contact the developer. The files were: {String.Join(", ", failedToLoadFiles)}");
                    }
                }
            }

            // Cleared only after every lock is released; then a single NeedsReload goes out for
            // the whole load.
            isLoading = false;
            callChangedEvent(CustomLevelChangeStatus.NeedsReload);
        }

        /// <summary>
        /// Reads one XML file into the registry; returns false for an empty path, a path the name
        /// pattern doesn't match, or a read or parse error, and true otherwise, even when the file
        /// holds no levels.
        /// </summary>
        private bool LoadFile(string filePath, XmlSerializer serializer)
        {

            if (string.IsNullOrEmpty(filePath))
                return false;

            // The file name is the text between the escaped folder path and the last .xml, so a
            // file under a subfolder keeps it, as sub\ES for sub\ES.xml; the pattern isn't
            // anchored at the start.
            Match regexMatch = Regex.Match(filePath, string.Format(@"{0}(.+)\.xml", Regex.Escape(Constants.Path_CustomLevels)));
            if (!regexMatch.Success)
                return false;

            var fileName = regexMatch.Groups[1].Value;
            int numberOfLevels = 0;

            // Reentrant when called from LoadAllLevelsFromXml, which already holds this lock.
            lock (xmlFilesLocker)
            {
                try
                {
                    _WriteDebugAndPrint($"Loading {fileName}", Features.FeatureDetail.CustomLevel, PrintTo.OutputTab1);

                    CustomLevelBase[] levels = null;

                    using (System.IO.TextReader reader = new System.IO.StreamReader(filePath))
                    {
                        // throws possible exceptions when the file is malformed (e.g. is missing end tags:)
                        levels = (CustomLevelBase[])serializer.Deserialize(reader);
                        reader.Close();
                    }

                    // A null or empty array adds nothing and leaves the file out of the loaded
                    // sets, though the method still reports success.
                    if (levels != null && levels.Length > 0)
                    {
                        foreach (var level in levels)
                        {
                            numberOfLevels++;
                            // FileName comes from the path, not from the XML, and is set before
                            // Add so the changed-file entry Add makes uses this name.
                            level.FileName = fileName;
                            // notify is false here, and isLoading keeps Changed from firing for
                            // any events the level raises.
                            Add(level, false);
                            // An empty Guid is replaced only after the level has already been
                            // registered and updated.
                            if (level.Guid == Guid.Empty)
                                level.Guid = Guid.NewGuid();
                        }

                        // Add file to loaded files
                        lock (loadedFiles)
                        {
                            loadedFiles.Add(filePath);
                        }

                        lock (loadedFileNames)
                        {
                            loadedFileNames.Add(fileName);
                        }
                    }

                    _WriteDebugAndPrint($"Loaded {fileName} [{numberOfLevels} level{(numberOfLevels == 1 ? "" : "s")}].", Features.FeatureDetail.CustomLevel, PrintTo.OutputTab1);
                    return true;
                }
                catch (Exception ex)
                {
                    _WriteError($"An error occurred while reading the file {fileName}: {ex.Message}");
                }

                return false;
            }
        }

        #endregion

        #endregion

        #region Image and text "templates" export and import
        /// <summary>
        /// Copies the settings of a custom level into a new level container and writes it to a template file.
        /// </summary>
        /// <param name="currentLevel"> The level whose settings are written to the template</param>
        /// <param name="templateFilename"> The path of the template file</param>
        public void SaveTemplate(CustomLevelBase currentLevel, string templateFilename)
        {
            // Only ChartLevel and SyroVexLevel can be written as templates; any other type, or
            // null, returns without writing a file.
            CustomLevelBase templateLevel;
            switch (currentLevel)
            {
                case ChartLevel _:
                    {
                        templateLevel = new ChartLevel();
                        break;
                    }
                case SyroVexLevel _:
                    {
                        templateLevel = new SyroVexLevel();
                        break;
                    }
                default:
                    templateLevel = null;
                    break;
            }

            if (templateLevel == null)
                return;

            // Only LevelId, caption, line, zone range, file name and alerts are copied; the Guid
            // and Instrument are not, nor are a ChartLevel's price and times.
            templateLevel.LevelId = currentLevel.LevelId;
            templateLevel.Caption = currentLevel.Caption;
            templateLevel.Line = currentLevel.Line;
            templateLevel.ZoneRangeLower = currentLevel.ZoneRangeLower;
            templateLevel.ZoneRangeUpper = currentLevel.ZoneRangeUpper;
            templateLevel.FileName = currentLevel.FileName;

            // Alerts reach the template as new CustomLevelAlert objects built from each existing
            // one.
            foreach (CustomLevelAlert additionalAlert in currentLevel.Alerts)
            {
                templateLevel.AddAlert(new CustomLevelAlert(additionalAlert));
            }

            if (currentLevel is ChartLevel)
            {
                ((ChartLevel)templateLevel).Workspace = ((ChartLevel)currentLevel).Workspace;
                ((ChartLevel)templateLevel).ShowInAllWorkspaces = ((ChartLevel)currentLevel).ShowInAllWorkspaces;

                // Each linked level is rebuilt with the same LevelId, caption, line, distance,
                // parent and zone range; its alerts are cast to LinkedLevelAlert before being
                // passed to the constructor.
                foreach (LinkedLevel linkedLevel in ((ChartLevel)currentLevel).LinkedLevels)
                {
                    var tmpLinkedLevel = new LinkedLevel();
                    tmpLinkedLevel.LevelId = linkedLevel.LevelId;
                    tmpLinkedLevel.Caption = linkedLevel.Caption;
                    tmpLinkedLevel.Line = linkedLevel.Line;
                    tmpLinkedLevel.Distance = linkedLevel.Distance;
                    tmpLinkedLevel.Parent = linkedLevel.Parent;
                    tmpLinkedLevel.ZoneRangeLower = linkedLevel.ZoneRangeLower;
                    tmpLinkedLevel.ZoneRangeUpper = linkedLevel.ZoneRangeUpper;

                    foreach (CustomLevelAlert additionalAlert in linkedLevel.Alerts)
                    {
                        tmpLinkedLevel.AddAlert(new LinkedLevelAlert(additionalAlert as LinkedLevelAlert));
                    }
                    ((ChartLevel)templateLevel).AddLinkedLevel(tmpLinkedLevel);
                }
            }

            try
            {
                // Overriding the attributes of BasicCustomLevel.Alerts with an XmlAttributes whose
                // XmlIgnore is false makes the serializer write Alerts regardless of what
                // attributes that member declares.
                var ignoreIsEnabledOverride = new XmlAttributeOverrides();
                XmlAttributes ignoreIsEnabledAttribute = new XmlAttributes();

                ignoreIsEnabledAttribute.XmlIgnore = false;
                ignoreIsEnabledOverride.Add(typeof(BasicCustomLevel), "Alerts", ignoreIsEnabledAttribute);

                using (TextWriter writer = new StreamWriter(templateFilename))
                {
                    // Serialized as BasicCustomLevel; this relies on that type knowing the
                    // ChartLevel and SyroVexLevel subtypes.
                    var serializer = new XmlSerializer(typeof(BasicCustomLevel), ignoreIsEnabledOverride);
                    serializer.Serialize(writer, templateLevel);
                    writer.Close();

                    serializer = null;
                }
            } catch (Exception ex)
            {
                // Failures are logged and also shown in a message box; no exception leaves the
                // method.
                _WriteError($"Error occurred while saving template file for level template to file [{templateFilename}]: [{ex.Message}]");
                NTMessageBox.Show($"Error occurred while saving template file for level template to file [{templateFilename}]: [{ex.Message}]",
                                    "Error!",
                                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// This will 'load' the additional alerts from template and append the to the alert collection of the current custom level.
        /// It will also replace base settings such as Caption, Line etc. from the current level container with those of the template file.
        /// </summary>
        /// <param name="currentLevel"> Level that will override base settings from template file </param>
        /// <param name="templateFilename"> file from which to load template from</param>
        public void LoadTemplate(CustomLevelBase currentLevel, string templateFilename)
        {
            CustomLevelBase templateLevel;
            // The instance built here is replaced by the deserialized one below, so the type
            // stored in the template, not currentLevel's type, decides which ChartLevel branches
            // apply.
            switch (currentLevel)
            {
                case ChartLevel _:
                    {
                        templateLevel = new ChartLevel();
                        break;
                    }
                case SyroVexLevel _:
                    {
                        templateLevel = new SyroVexLevel();
                        break;
                    }
                default:
                    return;
            }

            try
            {
                var serializeOverride = new XmlAttributeOverrides();
                XmlAttributes ignoreIsEnabledAttribute = new XmlAttributes();

                ignoreIsEnabledAttribute.XmlIgnore = false;
                // The same Alerts override as in SaveTemplate, so templates written there are read
                // back with their alerts.
                serializeOverride.Add(typeof(BasicCustomLevel), "Alerts", ignoreIsEnabledAttribute);

                using (TextReader reader = new StreamReader(templateFilename))
                {
                    var serializer = new XmlSerializer(typeof(BasicCustomLevel), serializeOverride);
                    // A read or cast failure ends in the catch below before currentLevel is
                    // touched, since BeginChanges comes afterwards.
                    templateLevel = (CustomLevelBase)serializer.Deserialize(reader);
                    reader.Close();
                }
                // BeginChanges and EndChanges bracket every edit made to the level from the
                // template.
                currentLevel.BeginChanges();

                // A fresh Guid gives the level a new identity once it has taken over the
                // template's settings.
                currentLevel.Guid = Guid.NewGuid();

                currentLevel.LevelId = templateLevel.LevelId;
                currentLevel.Caption = templateLevel.Caption;
                currentLevel.Line = templateLevel.Line;
                currentLevel.ZoneRangeLower = templateLevel.ZoneRangeLower;
                currentLevel.ZoneRangeUpper = templateLevel.ZoneRangeUpper;
                currentLevel.FileName = templateLevel.FileName;

                // The level's own alerts are discarded and replaced by alerts built from the
                // template's, not merged with them.
                currentLevel.Alerts.Clear();

                foreach (CustomLevelAlert templateAlert in templateLevel.Alerts)
                {
                    currentLevel.AddAlert(new CustomLevelAlert(templateAlert));
                }

                if (currentLevel is ChartLevel)
                {
                    ((ChartLevel)currentLevel).LinkedLevels.Clear();

                    // A template saved from a SyroVexLevel has no workspace, so a ChartLevel
                    // loading it gets an empty Workspace and keeps its ShowInAllWorkspaces value.
                    if (!(templateLevel is ChartLevel))
                        ((ChartLevel)currentLevel).Workspace = string.Empty;

                    if (templateLevel is ChartLevel)
                    {
                        ((ChartLevel)currentLevel).Workspace = ((ChartLevel)templateLevel).Workspace;
                        ((ChartLevel)currentLevel).ShowInAllWorkspaces = ((ChartLevel)templateLevel).ShowInAllWorkspaces;

                        foreach (LinkedLevel templateLinkedLevel in ((ChartLevel)templateLevel).LinkedLevels)
                        {
                            // Each linked level gets a new Guid and currentLevel as its parent,
                            // unlike SaveTemplate, which kept the source level's parent.
                            var tmpLinkedLevel = new LinkedLevel();
                            tmpLinkedLevel.Guid = Guid.NewGuid();
                            tmpLinkedLevel.LevelId = templateLinkedLevel.LevelId;
                            tmpLinkedLevel.Caption = templateLinkedLevel.Caption;
                            tmpLinkedLevel.Distance = templateLinkedLevel.Distance;
                            tmpLinkedLevel.Line = templateLinkedLevel.Line;
                            tmpLinkedLevel.Parent = currentLevel;
                            tmpLinkedLevel.ZoneRangeLower = templateLinkedLevel.ZoneRangeLower;
                            tmpLinkedLevel.ZoneRangeUpper = templateLinkedLevel.ZoneRangeUpper;

                            foreach (CustomLevelAlert templateLevelAlert in templateLinkedLevel.Alerts)
                            {
                                // Alerts are rebuilt field by field as LinkedLevelAlert objects
                                // parented to the new linked level; an alert of another type makes
                                // the cast yield null, and reading DistanceType then throws into
                                // the catch.
                                var tmpLinkedLevelAlert = new LinkedLevelAlert();
                                tmpLinkedLevelAlert.BaseLevel = templateLevelAlert.BaseLevel;
                                tmpLinkedLevelAlert.DistanceType = (templateLevelAlert as LinkedLevelAlert).DistanceType;
                                tmpLinkedLevelAlert.EmailMessage = templateLevelAlert.EmailMessage;
                                tmpLinkedLevelAlert.EmailSubject = templateLevelAlert.EmailSubject;
                                tmpLinkedLevelAlert.IsEnabled = templateLevelAlert.IsEnabled;
                                tmpLinkedLevelAlert.Message = templateLevelAlert.Message;
                                tmpLinkedLevelAlert.ResetInterval = templateLevelAlert.ResetInterval;
                                tmpLinkedLevelAlert.ResetType = templateLevelAlert.ResetType;
                                tmpLinkedLevelAlert.SendEmail = templateLevelAlert.SendEmail;
                                tmpLinkedLevelAlert.SoundFile = templateLevelAlert.SoundFile;
                                tmpLinkedLevelAlert.ZoneRangeLower = templateLevelAlert.ZoneRangeLower;
                                tmpLinkedLevelAlert.ZoneRangeUpper = templateLevelAlert.ZoneRangeUpper;
                                tmpLinkedLevelAlert.Parent = tmpLinkedLevel;
                                tmpLinkedLevel.AddAlert(tmpLinkedLevelAlert);
                            }
                            ((ChartLevel)currentLevel).AddLinkedLevel(tmpLinkedLevel);
                        }
                    }
                }

                // Reached only when every step above has succeeded.
                currentLevel.EndChanges();
            }
            catch (Exception ex)
            {
                // Errors are logged and also shown in a message box; the exception doesn't
                // propagate to the caller.
                _WriteError($"Error occurred while load template from file [{templateFilename}]: [{ex.Message}]");
                NTMessageBox.Show($"Error occurred while load template file for level template from file [{templateFilename}]: [{ex.Message}]",
                                    "Error!",
                                    MessageBoxImage.Error);
            }
        }
        #endregion
    }
    #endregion
}
