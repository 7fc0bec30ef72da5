/*
 * Drives a paged patient list with name and code filters, plus delete, edit and spreadsheet
 * export. A search resets to the first page and, off the UI thread, asks the patient service for
 * one page. It copies the page count, index, item count and rows into bindable properties. Pager
 * events fetch other pages through the same GetPagedData path, which does nothing until a search
 * has run once. A delete, or an edit window that returns a payload, reloads from the first page,
 * while export writes all patients to an .xlsx file chosen in a save dialog.
 */
using Telvevan.FSConnect.Localization;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Helper;
using Telvevan.Core.Pagination;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using ViewModelBase = Telvevan.Core.Presentation.ViewModelBase;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    /// <summary>
    /// Patient Management ViewModel
    /// </summary>
    public class PatientManagementViewModel : ViewModelBase
    {
        /// <summary>
        /// Patient Data Service
        /// </summary>
        private IPatientService _patientService;

        /// <summary>
        /// Available page sizes for telerik dropdown list
        /// </summary>
        private IEnumerable<EnumMemberViewModel> _availablePageSizes;

        /// <summary>
        /// Backing value for the page size dropdown; its setter also copies the numeric value into
        /// PageSize.
        /// </summary>
        private PageSizeEnums _selectedPageSize;

        private ObservableCollection<Patient> _patients;
        private Patient _selectedPatient;

        /// <summary>
        /// Gets or sets the PatientName filter
        /// </summary>
        private string _patientName;

        /// <summary>
        /// Gets or sets the PatientCode filter
        /// </summary>
        private string _patientCode;

        /// <summary>
        /// Indicates whether management page could be loaded
        /// </summary>
        private bool _canLoadPatients;

        /// <summary>
        ///  Edit Command
        /// </summary>
        private RelayCommand _editCommand;

        /// <summary>
        /// Last response from the patient service; PageCount, PageIndex and ItemsCount are copied
        /// from it after each query.
        /// </summary>
        private PaginationResponse<Patient> _paginationResponse;
        private int _pageSize;
        private int _pageCount;
        private int _pageIndex;
        private int _itemsCount;

        public PatientManagementViewModel(IServiceContainer container)
            : base(container)
        {
            _patientService = container.Resolve<IPatientService>();

            // Starts at 10 rows per page; the setter also sets PageSize, so a query can run before
            // the user touches the dropdown.
            SelectedPageSize = PageSizeEnums.PageSize1;

            PageIndexChangedCommand = new RelayCommand<PageIndexChangedEventArgs>(PageIndexChanged);

            SearchCommand = new RelayCommand(RefreshMessages);
            // Delete is enabled only while a patient is selected, which Delete relies on when it
            // reads SelectedPatient.ID.
            DeleteCommand = new RelayCommand(Delete, () => SelectedPatient != null);

            ExportCommand = new RelayCommand(Export);
        }

        /// <summary>
        /// Each member's numeric value is the row count per page, so the int cast in
        /// SelectedPageSize gives the page size directly; PageSize3 yields 30.
        /// </summary>
        public enum PageSizeEnums
        {
            [LocalizedDescription("PageSizeEnums_Size10", typeof(Resources))]
            PageSize1 = 10,

            [LocalizedDescription("PageSizeEnums_Size20", typeof(Resources))]
            PageSize2 = 20,

            [LocalizedDescription("PageSizeEnums_Size30", typeof(Resources))]
            PageSize3 = 30,

            [LocalizedDescription("PageSizeEnums_Size40", typeof(Resources))]
            PageSize4 = 40,

            [LocalizedDescription("PageSizeEnums_Size50", typeof(Resources))]
            PageSize5 = 50,
        }

        public PageSizeEnums SelectedPageSize
        {
            get
            {
                return _selectedPageSize;
            }
            set
            {
                _selectedPageSize = value;
                // Changing the page size updates PageSize but does not reload by itself; the new
                // size takes effect on the next query.
                PageSize = (int)SelectedPageSize;
                OnPropertyChanged(nameof(SelectedPageSize));
            }
        }

        public IEnumerable<EnumMemberViewModel> AvailablePageSizes
        {
            get
            {
                // Built from the enum on first read and cached for later bindings.
                return _availablePageSizes ?? (_availablePageSizes = EnumDataSource.FromType<PageSizeEnums>());
            }
        }

        public int PageSize
        {
            get
            {
                return _pageSize;
            }

            set
            {
                _pageSize = value;
                OnPropertyChanged(nameof(PageSize));
            }
        }

        public int PageCount
        {
            get
            {
                return _pageCount;
            }

            set
            {
                _pageCount = value;
                OnPropertyChanged(nameof(PageCount));
            }
        }

        public int PageIndex
        {
            get
            {
                return _pageIndex;
            }

            set
            {
                _pageIndex = value;
                OnPropertyChanged(nameof(PageIndex));
            }
        }

        public int ItemsCount
        {
            get
            {
                return _itemsCount;
            }

            set
            {
                _itemsCount = value;
                OnPropertyChanged(nameof(ItemsCount));
            }
        }

        public PaginationResponse<Patient> PaginationResponse
        {
            get { return _paginationResponse; }
            set
            {
                _paginationResponse = value;
                OnPropertyChanged(nameof(PaginationResponse));
            }
        }
        public ObservableCollection<Patient> Patients
        {
            get { return _patients; }
            set
            {
                _patients = value;
                OnPropertyChanged(nameof(Patients));
            }
        }

        /// <summary>
        /// Gets or sets the selected patient.
        /// </summary>
        /// <value>The selected patient.</value>
        public Patient SelectedPatient
        {
            get { return _selectedPatient; }
            set
            {
                _selectedPatient = value;
                OnPropertyChanged(nameof(SelectedPatient));
            }
        }

        /// <summary>
        /// Gets or sets the PatientName filter
        /// </summary>
        public string PatientName
        {
            get
            {
                return _patientName;
            }

            set
            {
                _patientName = value;
                OnPropertyChanged(nameof(PatientName));
            }
        }

        /// <summary>
        /// Gets or sets the PatientCode filter
        /// </summary>
        public string PatientCode
        {
            get
            {
                return _patientCode;
            }

            set
            {
                _patientCode = value;
                OnPropertyChanged(nameof(PatientCode));
            }
        }

        /// <summary>
        /// Gets or sets page index changed command,
        /// </summary>
        public RelayCommand<PageIndexChangedEventArgs> PageIndexChangedCommand { get; set; }

        /// <summary>
        /// Gets or sets search command,
        /// </summary>
        public RelayCommand SearchCommand { get; set; }

        /// <summary>
        /// Gets or sets delete command,
        /// </summary>
        public RelayCommand DeleteCommand { get; set; }

        /// <summary>
        /// Gets or sets export command,
        /// </summary>
        public RelayCommand ExportCommand { get; set; }

        /// <summary>
        /// Gets or sets edit command,
        /// </summary>
        public RelayCommand EditCommand
        {
            get
            {
                if (_editCommand == null)
                {
                    // The command is resolved from the container on first read and reused, so its
                    // options, including the callback, are fixed at that point.
                    _editCommand = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions()
                    {
                        View = "EditPatientView",
                        Size = new Size(624, 468),
                        Title = Resources.Title_ChildWindow_Edit_Paitent,
                        OpenModal = true,
                        Callback = EditChannelCallback,
                    }));
                }

                return _editCommand;
            }
        }

        private void EditChannelCallback(ChildWindowResult result)
        {
            // A window that closes without a result or payload causes no reload.
            if (result != null && result.Payload != null)
            {
                RefreshMessages();
            }
        }

        private async void PageIndexChanged(PageIndexChangedEventArgs args)
        {
            // Fetches the page the pager moved to, using the current page size and filters.
            await this.GetPagedData(args.NewPageIndex);
        }

        /// <summary>
        /// Refresh messages.
        /// </summary>
        private void RefreshMessages()
        {
            // Enables GetPagedData, whose guard otherwise blocks loads, and clears the list so old
            // rows are not shown while the new query runs.
            _canLoadPatients = true;
            Patients = null;
            // The load runs off the UI thread and restarts at page 0, so a new search or refresh
            // does not keep the previous page.
            ExecuteOnBackgroudThread(LoadPatientsAsync);
        }

        private async void LoadPatientsAsync()
        {
            PageIndex = 0;
            await this.GetPagedData(PageIndex);
        }

        private async Task GetPagedData(int pageIndex)
        {
            try
            {
                // Until RefreshMessages has run once, pager events fetch nothing, which keeps page
                // changes from querying before the first search.
                if (!_canLoadPatients)
                    return;

                IsBusy = true;
                // The service receives the rows per page, the requested page index (0 for the
                // first page after a search) and the current name and code filters.
                PaginationResponse = await _patientService.QueryPatientsWithPagination(PageSize, pageIndex, GetFilter());
                PageCount = PaginationResponse.PageCount;
                // PageIndex is taken from the response rather than from the argument, so the pager
                // shows the page the service actually returned.
                PageIndex = PaginationResponse.PageIndex;
                ItemsCount = PaginationResponse.ItemsCount;

                Patients = PaginationResponse.Data.ToObservableCollection();
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                // Runs after success, failure and the early return, so the busy indicator is
                // cleared in every case.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Both filters are read at query time, so edits to them take effect on the next search or
        /// page change.
        /// </summary>
        private PatientFilter GetFilter()
        {
            return new PatientFilter()
            {
                PatientName = PatientName,
                PatientCode = PatientCode
            };
        }


        private async void Delete()
        {
            // Any result other than OK returns here, before the busy flag is set and before
            // anything is deleted.
            if (CustomMessageBox.Show(Resources.Label_DeletePatientWarnning, Resources.Label_DeletePatientConfirm, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            try
            {
                IsBusy = true;
                // Deletes by the selected patient's ID, then reloads from the first page so the
                // removed row and the counts update.
                await _patientService.DeleteById(SelectedPatient.ID);
                RefreshMessages();
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void Export()
        {
            IsBusy = true;
            try
            {
                // Fetches the whole patient list rather than the current page, so the export
                // ignores paging, and the name and code filters are not passed.
                var patients = await _patientService.GetAll(false);
                var helper = new EnumHelper();
                // The dialog and the workbook run on the UI thread at ApplicationIdle priority, so
                // they start once pending dispatcher work is done.
                ExecuteOnUIThread(() =>
                {
                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                    // The default file name is built from the current local time to the second, so
                    // consecutive exports suggest different names.
                    saveFileDialog1.FileName = "patients_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";
                    saveFileDialog1.InitialDirectory = @"C:\";
                    // Any dialog result other than OK skips writing, and no message is shown.
                    if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            // The workbook is built in memory and written to the chosen file on
                            // save, replacing any existing file; the inner catch reports errors.
                            using (ExcelPackage pck = new ExcelPackage())
                            {
                                pck.Workbook.Worksheets.Add("Patients");
                                ExcelWorksheet worksheet = pck.Workbook.Worksheets[1];

                                // EPPlus cell coordinates are 1-based; row 1 holds the seven
                                // column headers, and colIndex advances after each write.
                                var rowIndex = 1;
                                var colIndex = 1;
                                worksheet.SetValue(rowIndex, colIndex++, Resources.Label_DsPatientUid);
                                worksheet.SetValue(rowIndex, colIndex++, Resources.Label_PatientName);
                                worksheet.SetValue(rowIndex, colIndex++, Resources.Label_Patient_Gender);
                                worksheet.SetValue(rowIndex, colIndex++, Resources.Label_AnamnesisNumber);
                                worksheet.SetValue(rowIndex, colIndex++, Resources.Label_Birthday);
                                worksheet.SetValue(rowIndex, colIndex++, Resources.Label_Age);
                                worksheet.SetValue(rowIndex, colIndex++, Resources.Label_ContactNumber);

                                foreach (var item in patients)
                                {
                                    // Each patient gets the next row, and colIndex restarts at 1
                                    // so its seven values line up under the headers.
                                    rowIndex += 1;
                                    colIndex = 1;
                                    var name = item.FullName.Trim();                                    
                                    // A null gender gives an empty cell instead of a description.
                                    var gender = item.Gender != null ? helper.GetEnumDescription(item.Gender) : string.Empty;

                                    worksheet.SetValue(rowIndex, colIndex++, item.DsPatientUid);
                                    worksheet.SetValue(rowIndex, colIndex++, name);
                                    worksheet.SetValue(rowIndex, colIndex++, gender);
                                    worksheet.SetValue(rowIndex, colIndex++, item.Code);
                                    // The birth date is converted to local time and written as
                                    // text; a missing date passes null.
                                    worksheet.SetValue(rowIndex, colIndex++, item.DateOfBirth?.LocalDateTime.ToString());
                                    worksheet.SetValue(rowIndex, colIndex++, item.GetAge());
                                    worksheet.SetValue(rowIndex, colIndex++, item.Contact);
                                }

                                // After the header row and after every patient row, colIndex ends
                                // at 8, so columns 1 to 7 are auto-fitted even when there are no
                                // patients.
                                for (int i = 1; i < colIndex; i++)
                                {
                                    worksheet.Column(i).AutoFit();
                                }

                                // The file is written only here, after every row is filled, and
                                // the success message follows.
                                pck.SaveAs(new System.IO.FileInfo(saveFileDialog1.FileName));

                                _messageService.ShowMessage(Resources.Message_Export_Succeed, 2000, 80);
                            }
                        }
                        catch (Exception ex)
                        {
                            _messageService.ShowExceptionMessage(ex);
                            _log.Error(ex);
                        }
                    }
                }, DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                // Catches failures before the UI-thread step, such as the patient fetch; errors
                // while building or saving the file are handled by the inner catch instead.
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
