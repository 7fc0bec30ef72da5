/*
 * Holds the one patient record shared across the app through GetInstance, since the constructor is
 * private. Name, UserId, Gender and Age store display text made of a resource label followed by
 * the value, and Name and UserId also keep the bare value for export. Setting Birthday works out
 * an age and pushes it through the Age setter. GetPatientJson builds the export from the bare name
 * and ID, a numeric gender and the raw birthday. Every setter raises PropertyChanged, so bound
 * views refresh.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Linq;

namespace ZalteTro_CS.Model
{
    public class Patient: INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that.
        /// </summary>
        private static Patient instance;
        /// <summary>
        /// Until Name is set, the display name is the label alone.
        /// </summary>
        private string name = Properties.Resources.Name;
        /// <summary>
        /// Bare name without the label, used only for JSON export.
        /// </summary>
        private string Onlyname = "";
        private string userId = Properties.Resources.ID;
        private string OnlyuserId = "";
        private string gender = Properties.Resources.Sex;
        private string age = Properties.Resources.Age;
        private string birthday = "";
        private Patient()
        {
        }
        /// <summary>
        /// Lazily creates the single instance; later calls return the same object.
        /// </summary>
        public static Patient GetInstance()
        {
            if(instance==null)
            {
                instance = new Patient();
            }
            return instance;
        }

        public string GetPatientJson()
        {
            // Gender is 1 when the labelled Gender text contains the Male resource string, and 0
            // otherwise, including when Gender was never set.
            int gender = 1;
            if (Gender.Contains(Properties.Resources.Male))
            {
                gender = 1;
            }
            else
            {
                gender = 0;
            }
            return new JObject
            {
                {"Patient_Name",Onlyname},
                {"Patient_ID",OnlyuserId },
                {"Patient_Gender",gender },
                {"Patient_Birth",Birthday}
            }.ToString();
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => name;
            set
            {
                // The raw value goes to export, and the prefixed copy goes to display.
                Onlyname = value;
                name = Properties.Resources.Name + value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public string UserId
        {
            get => userId;
            set
            {
                OnlyuserId = value;
                userId = Properties.Resources.ID + value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UserId"));
            }
        }

        public string Gender
        {
            get => gender;
            set
            {
                gender = Properties.Resources.Sex + value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Gender"));
            }
        }
      
        public string Age
        {
            get => age;
            set
            {
                age = Properties.Resources.Age + value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Age"));
            }
        }

        public string Birthday
        {
            get => birthday;
            set
            {
                birthday = value;
                // An unparsable string throws here, after the field has already changed, so Age is
                // not updated and no Birthday notification is raised.
                DateTime Birth = Convert.ToDateTime(birthday);
                int BirthYear = Birth.Year;
                int BirthMonth = Birth.Month;
                DateTime NowDate = System.DateTime.Now;
                int NowYear = NowDate.Year;
                // The month difference becomes a fraction of a year. With a year difference of 24,
                // birth month 9 and current month 3, this is -6/12, giving 23.5. Days are ignored.
                float Month = (float)(NowDate.Month - BirthMonth) / 12;
                float ageYears = NowYear - BirthYear + Month;
                string Age = ageYears.ToString("0.#");
                // Goes through the Age setter so the label is added and the Age change is
                // announced.
                GetInstance().Age = Age;

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Birthday"));
            }
        }
    }
}
