/*
 * Shows the shared Model.Patient record in a dialog and writes edits back to it. The constructor
 * localizes all captions, drops a caption-length prefix from the stored id and name, and sets the
 * gender and birthday controls. setPatientInfo refills the same controls from another Patient. OK
 * stores every field and then replaces Age with a fractional year count, while Cancel stores
 * nothing.
 */
using ZalteTro_CS.View;
using System;
using System.Windows;
using System.Windows.Controls;
using ZalteTro_CS.Model;

namespace ZalteTro_CS
{
    /// <summary>
    /// PatientWindow1.xaml 的交互逻辑
    /// </summary>
    public partial class PatientWindow1 : Window
    {
        public PatientWindow1()
        {
            InitializeComponent();

            btnCancel.Content = Properties.Resources.Cancel;
            btnOK.Content = Properties.Resources.OK;

            CaseInfoLabel.Content = Properties.Resources.PatientInformation;
            IDLabel.Content = Properties.Resources.ID;
            NameLabel.Content = Properties.Resources.Name;
            SexLabel.Content = Properties.Resources.Sex;
            RadioButtonMale.Content = Properties.Resources.Male;
            RadioButtonFemale.Content = Properties.Resources.Female;
            BirthdayLabel.Content = Properties.Resources.Birthday;
            btnCreateNewCase.Content = Properties.Resources.CreateNewCase;

            btnReport.Content = Properties.Resources.Report;

            // Drops as many leading characters as the localized ID caption has: a 3-character
            // caption and a 7-character stored id keep the last 4. The stored id must be at least
            // as long as the caption.
            int indexID = Properties.Resources.ID.Length;
                int strLength = Model.Patient.GetInstance().UserId.Length-indexID;
            UserId.Text = Model.Patient.GetInstance().UserId.Substring(indexID, strLength);

            int indexUserName = Properties.Resources.Name.Length;
            strLength = Model.Patient.GetInstance().Name.Length - indexUserName;
            UserName.Text = Model.Patient.GetInstance().Name.Substring(indexUserName, strLength);

            // Any gender text containing the localized Male word selects Male; any other text
            // selects Female.
            if (Model.Patient.GetInstance().Gender.Contains(Properties.Resources.Male))
            {
                RadioButtonMale.IsChecked = true;
                RadioButtonFemale.IsChecked = false;
            }
            else
            {
                RadioButtonMale.IsChecked = false;
                RadioButtonFemale.IsChecked = true;
            }

            try
            {
                string[] strDate = Birthday.Text.Split(new char[] { '/' }, 3);
                // The birthday is read as the Birthday setter reads it, in the current culture (the
                // picker's own text is stored on OK). Empty or unreadable text leaves the picker empty.
                Birthday.SelectedDate = System.Convert.ToDateTime(Model.Patient.GetInstance().Birthday);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs Close through the window's dispatcher, so other threads can call it. Invoke waits
        /// for the close, and any exception is shown in a message box.
        /// </summary>
        public void CloseWindow()
        {
            try

            {

                this.Dispatcher.Invoke(() =>
                    {
                        this.Close();
                    }
                );
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Unlike the constructor, this leaves the name box as it is and puts the birthday string
        /// into the picker's text as given.
        /// </summary>
        public void setPatientInfo(Patient patient)
        {
            this.UserId.Text = patient.UserId.Substring(Properties.Resources.ID.Length);

            if (patient.Gender.Contains(Properties.Resources.Male))
            {
                RadioButtonMale.IsChecked = true;
            }
            else
            {
                RadioButtonFemale.IsChecked = true;
            }
            this.Birthday.Text = patient.Birthday;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Sure(object sender, RoutedEventArgs e)
        {
            // The date is parsed first: if ToDateTime throws on empty or unparseable text, nothing
            // is stored and the window stays open.
            DateTime dt = System.Convert.ToDateTime(Birthday.Text);
            Model.Patient.GetInstance().Name = UserName.Text;
            Model.Patient.GetInstance().UserId = UserId.Text;
            // This raw birthday text is only held briefly; Age is overwritten with the computed
            // age below.
            Model.Patient.GetInstance().Age = Birthday.Text;

            // If neither button is checked, Gender keeps its earlier value.
            if (RadioButtonMale.IsChecked == true)
            {
                Model.Patient.GetInstance().Gender = Properties.Resources.Male;
            }
            if (RadioButtonFemale.IsChecked == true)
            {
                Model.Patient.GetInstance().Gender = Properties.Resources.Female;
            }

            Model.Patient.GetInstance().Birthday = Birthday.Text;

            int year = dt.Year;
            int month = dt.Month;

            DateTime dt11 =DateTime.Now;

            int yearNow = dt11.Year;
            int monthNow = dt11.Month;

            // Only year and month count. A year difference of 24 with birth month 10 and current
            // month 3 gives 24 + (3 - 10) / 12 = 23.42, which "0.#" formats as "23.4"; equal
            // months give a whole number such as "24".
            float cc = (monthNow - month)/12.0f;
            float aa = yearNow - year+cc;

            string sAge = aa.ToString("0.#");

            Model.Patient.GetInstance().Age = sAge;

            this.Close();
        }
        /// <summary>
        /// Only resets the form, to Male and the current date and time; the model changes only if
        /// OK follows.
        /// </summary>
        private void Button_NewCreat(object sender, RoutedEventArgs e)
        {
            UserName.Text = "";
            UserId.Text = "";
            RadioButtonMale.IsChecked = true;
            Birthday.Text = DateTime.Now.ToString();
        }
        /// <summary>
        /// The report opens modeless, owned by and centred on this window, so it stays above it.
        /// </summary>
        private void Button_Report(object sender, RoutedEventArgs e)
        {
            ReportWindow1 report = new ReportWindow1();
            report.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            report.Owner = this;
            report.Show();
        }
    }
}
