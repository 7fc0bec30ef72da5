/*
 * Runs a popup for naming a new report template. It edits the ReportTemplateModel held as the view
 * container's payload and keeps no copy of its own. OK is enabled only while the model has a
 * non-blank display name and file, and closes with the model. Cancel closes with a negative
 * result.
 */
using Telvevan.Core;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using Telerik.Windows.Controls;
namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class NewReportTemplateViewModel : PopupViewModel
    {
        public RelayCommand OK { get; private set; }

        public RelayCommand Cancel { get; private set; }

        /// <summary>
        /// Reads and writes the model's DisplayName; with no model it reads null and ignores
        /// writes. Each change asks OK to re-check whether it can run.
        /// </summary>
        public string Name
        {
            get
            {
                return Model?.DisplayName;
            }
            set
            {
                if (Model != null && Model.DisplayName != value)
                {
                    Model.DisplayName = value;
                    RaisePropertyChanged("Name");
                    OK.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Returns null when there is no container or the payload is not a ReportTemplateModel.
        /// </summary>
        public ReportTemplateModel Model
        {
            get
            {
                return ViewContainer?.Payload as ReportTemplateModel;
            }
            set
            {
                if (ViewContainer != null)
                    ViewContainer.Payload = value;

                RaisePropertyChanged(nameof(Model));
            }
        }


        public NewReportTemplateViewModel(IServiceContainer scope) : base(scope)
        {
            OK = new RelayCommand(OnOK, OnCanOK, false);
            Cancel = new RelayCommand(OnCancel, false);
            
        }

        /// <summary>
        /// For example, a display name of "   " or an empty File gives false, and "Chest" with a
        /// non-blank File gives true.
        /// </summary>
        private bool OnCanOK()
        {
            if (Model != null)
                return !string.IsNullOrWhiteSpace(Model.DisplayName?.Trim()) && !string.IsNullOrWhiteSpace(Model.File);

            return false;
        }

        private void OnOK()
        {
            Close(true, Model);
        }

        private void OnCancel()
        {
            Close(false);
        }
        
    }

}
