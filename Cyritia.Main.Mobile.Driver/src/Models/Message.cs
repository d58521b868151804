/*
 * Wraps a FreeTextMessage for data binding, exposing its fields as read-only properties; only
 * Confirmed can change, and only from false to true, raising PropertyChanged when it does.
 */
using Cyritia.Main.Mobile.SyncData;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class Message : INotifyPropertyChanged
    {
        private FreeTextMessage _ftm;
        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public int FTM_Id => _ftm.FTM_Id;
        public string Text => _ftm.FTM_Text;
        public string Sender => _ftm.FTM_FirstAndLastName;
        /// <summary>
        /// A 24-hour clock time with no date, so a message created at 2:05 pm shows as 14:05.
        /// </summary>
        public string Time => _ftm.FTM_Created.ToString("HH:mm");
        public bool Outgoing => _ftm.FTM_Outgoing;
        
        public bool Confirmed
        {
            get
            {
                return _ftm.FTM_Confirmed;
            }

            set
            { 
                // Setting false, or true when already confirmed, does nothing and raises no event.
                if (value == true && _ftm.FTM_Confirmed == false)
                {
                    _ftm.FTM_Confirmed = value;
                    // CallerMemberName supplies "Confirmed" as the property name.
                    OnPropertyChanged();
                }
            }
        }

        

        public Message(FreeTextMessage ftm)
        {
            _ftm = ftm;
        }




    }
}
