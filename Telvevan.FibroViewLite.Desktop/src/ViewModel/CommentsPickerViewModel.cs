/*
 * Runs a popup where the user picks comment entries from a named dictionary, joins the picked
 * entries into an editable text and returns that text when confirmed. Loading the view starts a
 * background fetch of the dictionary and reads a Lua script from a folder under the application
 * base. A service reconnect retries the fetch until one has found the dictionary. Any change to
 * the selected collection rebuilds the text. Running the script replaces the text with the
 * script's first return value, and the script can read the selected exam and the full comment
 * list.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;
using Neo.IronLua;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class CommentsPickerViewModel : PopupViewModel
    {
        /// <summary>
        /// Dictionary fetched by name; because the query result goes through SingleOrDefault, more
        /// than one match throws, and LoadCommentsAsync catches and shows that error.
        /// </summary>
        const string DictionaryName = "CommentDictionary";

        IDictionaryService _dictService;
        private ObservableCollection<DictionaryItem> _comments;
        private ObservableCollection<DictionaryItem> _selectedComments;
        private string _commentsText;
        private bool _isTipsVisible;
        /// <summary>
        /// Set only when the dictionary was found and cleared when a fetch throws;
        /// OnServiceConnected reads it to decide whether to fetch again.
        /// </summary>
        bool _isLoaded;
        ExamViewModel _selectExam;
        string _scriptCode;
        private bool _wrapCommentsText = true;
        /// <summary>
        /// Only the collection created here gets the CollectionChanged handler, so a collection
        /// assigned later through the SelectedComments setter does not rebuild the text.
        /// </summary>
        public CommentsPickerViewModel(IServiceContainer container) : base(container)
        {
            _dictService = container.Resolve<IDictionaryService>();
            this.Comments = new ObservableCollection<DictionaryItem>();
            this.SelectedComments = new ObservableCollection<DictionaryItem>();
            this.SelectedComments.CollectionChanged += SelectedComments_CollectionChanged;
            RunCommand = new RelayCommand(OnRunScript,false);
            SaveScriptCommand = new RelayCommand(OnSaveScript,false);
            OkCommand = new RelayCommand(ComfirmComments,false);
            // Starts empty rather than null until OnViewLoaded finds a script file.
            ScriptCode = string.Empty;
        }
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // Fetch is started without waiting, so it runs alongside the script file read below.
            Task.Factory.StartNew(LoadCommentsAsync);
            try
            {
                // Resolved from the AppDomain application base, while OnSaveScript builds its path
                // from the executing assembly's directory.
                var scriptPath = Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "LuaScripts/LuaCode.lua");
                _log.Info("OnViewLoad load luaScript path is :" + scriptPath+" ");
                if (File.Exists(scriptPath))
                {
                    var scriptCode = File.ReadAllText(scriptPath);
                    ScriptCode = scriptCode;
                }
                else
                {
                    // Creates the folder and an empty file so the path exists for later loads;
                    // ScriptCode stays empty. The stream from File.Create is closed at once to
                    // release the handle.
                    Directory.CreateDirectory(Path.GetDirectoryName(scriptPath));
                    File.Create(scriptPath).Close();
                }
            }
            catch (System.Exception ex)
            {
                ShowErrorMessage(ex);
            }
        }
        protected override void OnServiceConnected(object sender, System.EventArgs e)
        {
            base.OnServiceConnected(sender, e);
            // Only retries when no earlier fetch has found the dictionary.
            if (!_isLoaded)
            {
                Task.Factory.StartNew(LoadCommentsAsync);
            }
        }
        protected override void OnSetpayload(object payload)
        {
            base.OnSetpayload(payload);
            if (payload != null)
            {
                // A payload that is not an ExamViewModel throws on the cast; a null payload leaves
                // the previous exam in place.
                this.SelectExam = (ExamViewModel)payload;

            }
        }

        public RelayCommand RunCommand { get; set; }

        public RelayCommand SaveScriptCommand { get; set; }

        public RelayCommand OkCommand { get;private set; }

        public ExamViewModel SelectExam
        {
            get
            {
                return _selectExam;
            }
            set
            {
                _selectExam = value;
                RaisePropertyChanged(nameof(SelectExam));
            }
        }

        public ObservableCollection<DictionaryItem> Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
                this.OnPropertyChanged("Comments");
            }
        }

        public string ScriptCode
        {
            get
            {
                return _scriptCode;
            }
            set
            {
                _scriptCode = value;
                RaisePropertyChanged(nameof(ScriptCode));
            }
        }

        public string CommentsText
        {
            get
            {
                return _commentsText;
            }

            set
            {
                // Equal values skip the change notification.
                if (_commentsText != value)
                {
                    _commentsText = value;
                    this.OnPropertyChanged("CommentsText");
                }
            }
        }

        public ObservableCollection<DictionaryItem> SelectedComments
        {
            get
            {
                return _selectedComments;
            }

            set
            {
                if (_selectedComments != value)
                {
                    _selectedComments = value;
                    this.OnPropertyChanged("SelectedComments");
                }
            }
        }

        /// <summary>
        /// A change rebuilds CommentsText at once with or without line breaks; no change
        /// notification is raised for this property itself.
        /// </summary>
        public bool WrapCommentsText
        {
            get
            {
                return _wrapCommentsText;
            }

            set
            {
                if (_wrapCommentsText != value)
                {
                    _wrapCommentsText = value;
                    UpdateCommentsText();
                }
            }
        }

        public bool IsTipsVisible
        {
            get
            {
                return _isTipsVisible;
            }

            set
            {
                if (_isTipsVisible != value)
                {
                    _isTipsVisible = value;
                    this.OnPropertyChanged("IsTipsVisible");
                }
            }
        }

        /// <summary>
        /// Makes sure the folder and file exist, then overwrites the file with the script text as
        /// UTF-8 and shows a success message; any IO failure is shown as an error message.
        /// </summary>
        private void OnSaveScript()
        {
            try
            {
                var scriptCode = this.ScriptCode;
                var dataPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var scriptDir = Path.Combine(dataPath, "LuaScripts");
                var scriptPath = Path.Combine(scriptDir, "LuaCode.lua");
                if (!Directory.Exists(scriptDir))
                {
                    Directory.CreateDirectory(scriptDir);
                }
                _log.Info("script path : " + scriptPath);
                if (!File.Exists(scriptPath))
                {
                    // Disposing the stream at once releases the file before WriteAllText opens it.
                    using (File.Create(scriptPath)) { };
                }
                File.WriteAllText(scriptPath, scriptCode, Encoding.UTF8);
                this.ShowMessage(Resources.Save_Succeed);
            }
            catch (System.Exception ex)
            {
                ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// Each run uses a new Lua engine, disposed afterwards, and a new environment with two
        /// globals, "exam" and "Comments". The chunk is run under the name "test.lua". Its first
        /// return value, converted with ToString, becomes CommentsText; for example a script ending
        /// in return "Normal" sets the text to "Normal". Failures go to a notification rather than
        /// a message box.
        /// </summary>
        public void OnRunScript()
        {
            try
            {
                using (dynamic lua = new Lua())
                {
                    LuaGlobal exec = lua.CreateEnvironment();
                    exec["exam"] = this.SelectExam;
                    exec["Comments"] = this.Comments;
                    var dcHunk = exec.DoChunk(this.ScriptCode, "test.lua");
                    var obj = dcHunk[0];
                    this.CommentsText = obj?.ToString();
                }
            }
            catch (System.Exception ex)
            {
                base.ShowErrorNotification(ex);
            }
        }

        /// <summary>
        /// Runs on a pool task through async void, so exceptions are handled here. IsBusy makes a
        /// call return early while another fetch is marked busy.
        /// </summary>
        private async void LoadCommentsAsync()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                this.IsTipsVisible = false;
                var dictionary = (await _dictService.Query(d => d.Name == DictionaryName)).SingleOrDefault();
                if (dictionary != null)
                {
                    _isLoaded = true;
                    var commentItems = dictionary.Items;
                    // Tips show when the dictionary exists but has no items.
                    this.IsTipsVisible = commentItems == null || commentItems.Count == 0;
                    // Collections are replaced on the UI thread at idle priority because the view
                    // binds to them.
                    ExecuteOnUIThread(items =>
                    {
                        this.Comments = new ObservableCollection<DictionaryItem>(items ?? Enumerable.Empty<DictionaryItem>());
                        // Clearing the selection raises CollectionChanged, which empties
                        // CommentsText.
                        this.SelectedComments?.Clear();
                    }, commentItems, DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsTipsVisible = true;
                    ExecuteOnUIThread(() =>
                    {
                        this.Comments?.Clear();
                        SelectedComments?.Clear();
                    }, DispatcherPriority.ApplicationIdle);
                }
            }
            catch (System.Exception ex)
            {
                // Clearing the flag lets the next service connection try the fetch again.
                _isLoaded = false;
                ShowErrorMessage(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void SelectedComments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCommentsText();
        }

        /// <summary>
        /// Joins DisplayValue of each selected item with the configured "CommentsSeparator" (empty
        /// when unset) and, when wrapping, a newline after each. With "A" and "B", separator ";"
        /// and wrapping on, the builder holds "A;\r\nB;\r\n", and Trim leaves "A;\r\nB;"; with
        /// wrapping off the result is "A;B;". Trim strips whitespace only, so a trailing separator
        /// stays.
        /// </summary>
        private void UpdateCommentsText()
        {
            List<string> comments = this.SelectedComments?.Select(d => d.DisplayValue)?.ToList();
            if (comments?.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                string separator = (_configuration as IDynamicObject).GetStringValue("CommentsSeparator") ?? string.Empty;
                string lineBreak = WrapCommentsText ? System.Environment.NewLine : string.Empty;
                comments.ForEach(comment => builder.Append(comment).Append(separator).Append(lineBreak));
                this.CommentsText = builder.ToString().Trim();
            }
            else
            {
                this.CommentsText = string.Empty;
            }
        }

        /// <summary>
        /// Closes with a positive result and the current text, including any manual edits or script
        /// output.
        /// </summary>
        private void ComfirmComments()
        {
            Close(true, this.CommentsText);
        }
    }
}
