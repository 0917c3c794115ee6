/*
 * Exposes the scan screen's values as bindable properties, each backed by a private field and
 * reporting through one shared helper only when a set value differs from the stored one. Nothing
 * here links the properties, so callers set them in any order and, for example, CheckInProgress
 * and ResultSet may both be true.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace PelriRia
{
    public class ScanResultViewModel : INotifyPropertyChanged
    {
        string state;
        string message;
        string code;
        bool resultSet;
        bool checkInProgress;
        Color statusColor;
        int seconds;

        public Color StatusColor
        {
            get { return statusColor; }
            set
            {
                // Skipping an equal value means a repeated set raises no event, so bound views are
                // not refreshed needlessly and a two-way binding writing back the same colour
                // cannot loop.
                if (statusColor == value)
                {
                    return;
                }
                statusColor = value;
                OnPropertyChanged("StatusColor");
            }
        }

        public bool CheckInProgress
        {
            get { return checkInProgress; }
            set
            {
                if (checkInProgress == value)
                {
                    return;
                }
                checkInProgress = value;
                OnPropertyChanged("CheckInProgress");
            }
        }

        public bool ResultSet
        {
            get { return resultSet; }
            set
            {
                if (resultSet == value)
                {
                    return;
                }

                resultSet = value;
                OnPropertyChanged("ResultSet");
            }
        }

        /// <summary>
        /// The class only stores this count; nothing here advances or resets it.
        /// </summary>
        public int Seconds
        {
            get { return seconds; }
            set
            {
                if (seconds == value)
                {
                    return;
                }

                seconds = value;
                OnPropertyChanged("Seconds");
            }
        }


        public string State
        {
            get { return state; }
            set
            {
                // String equality compares contents, and null equals null, so assigning identical
                // text or null twice raises nothing.
                if (state == value)
                {
                    return;
                }
                state = value;
                OnPropertyChanged("State");
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                if (message == value)
                {
                    return;
                }
                message = value;
                OnPropertyChanged("Message");
            }
        }

        public string Code
        {
            get { return code; }
            set
            {
                if (code == value)
                {
                    return;
                }
                code = value;
                OnPropertyChanged("Code");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the null-conditional call does nothing. The name strings must
            // match the property names exactly, since renaming a property without its string
            // silently stops binding updates.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
