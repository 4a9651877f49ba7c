/*
 * Wraps a contact row with display values for WPF binding: name formats, initials, an avatar
 * colour taken from the id, group or standard avatar visibility, a selection colour, and status
 * text and icon. Status drives the rest of the status values: setting Status, or reading
 * GetStatusText, fills GetStatusText and GetStatusImage from the two status tables. The first read
 * of GetStatusText while the status is still -1 fetches the status through a delegate, using dbid
 * and portal_id. SelectedColor, GetStatusText and GetStatusImage raise PropertyChanged when set,
 * and IsSelected and Status reach the view through them.
 */
using ChatWpfLibrary.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace ChatWpfLibrary.Domain.Models
{
    public class ContactModel : ContactEntity, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Codes held in user_group; only the group value is ever tested.
        /// </summary>
        private const int USER_IS_A_USER = 0;
        private const int USER_IS_A_GROUP = 1;
        private const string SELECTED_CONTACT_COLOR = "#96C896";
        private const string NOT_SELECTED_CONTACT_COLOR = "#ffffff";
        /// <summary>
        /// Backing value for IsSelected; its setter keeps SelectedColor in step with it.
        /// </summary>
        private bool _IsSelected = false;
        /// <summary>
        /// Prende direttamente la stringa per poter mostrare l'immagine colorata
        /// https://www.c-sharpcorner.com/article/generate-random-unique-color-code-in-c-sharp-net/
        /// </summary>
        public static Dictionary<int, string> ColorDictionary = new Dictionary<int, string>
        {
            {8,"#FF9900"},
            {7,"#D329D3"},
            {6,"#1EB1D8"},
            {5,"#2A9B2A"},
            {4,"#E01E1E"},
            {3,"#7A4610"},
            {2,"#3A36CB"},
            {1,"#666666"},
            {0,"#000000"},
        };
        #region NOME COGNOME \ COGNOME NOME
        /// <summary>
        /// prende nome e cognome 
        /// restituisce nome + " " + cognome
        /// </summary>
        public string nameSurname {
            get
            {
                // Always inserts the space, so a missing name or surname leaves a leading or
                // trailing blank.
                return name + " " + surname;
            }
        }
        /// <summary>
        /// prende cognome e nome
        /// restituisce cognome + " " + nome
        /// </summary>
        public string SurnameName
        {
            get
            {
                // The comma goes in only when both parts are non-empty: surname "B" with name "A"
                // gives "B, A", and surname "B" with an empty name gives "B".
                var separator = (string.IsNullOrEmpty(surname) || string.IsNullOrEmpty(name) ? "" : ", ");
                return surname + separator + name;
            }
        }
        #endregion
        #region Avatar
        /// <summary>
        /// Prende nome e cognome e ne crea le iniziali 
        /// </summary>
        public string Initials
        {
            get
            {
                var initials = "";
                // Takes the first character of each non-empty part, so "Ada" and "Bell" give "AB"
                // and a single part gives one letter.
                if (name.Length > 0)
                {
                    initials += name.Substring(0, 1);
                }
                if (surname.Length > 0)
                {
                    initials += surname.Substring(0, 1);
                }
                return initials;
            }
        }
        /// <summary>
        /// Prende il colore a seco del Dbid per creare il rando di colori per i contatti
        /// </summary>
        public string ColorAvatar
        {
            get
            {
                // C# remainder keeps the sign of dbid, so Abs brings it into 0..8, and every one
                // of those keys exists in ColorDictionary: dbid 23 gives 5, and dbid -4 gives 4.
                var rem = Math.Abs(this.dbid % 9);
                string color;
                ColorDictionary.TryGetValue(rem, out color);
                return color;
            }
        }
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                // Going through SelectedColor raises the change notice; IsSelected raises none of
                // its own.
                SelectedColor = value ? SELECTED_CONTACT_COLOR : NOT_SELECTED_CONTACT_COLOR;
            }
        }
        private string _SelectedColor = NOT_SELECTED_CONTACT_COLOR;
        public string SelectedColor
        {
            get
            {
                return _SelectedColor;
            }
            set
            {
                _SelectedColor = value;
                OnPropertyChangedName("SelectedColor");
            }
        }
        /// <summary>
        /// Se l'utente è un gruppo
        /// </summary>
        public bool IsAGroup
        {
            get
            {
                // Any user_group value other than 1 counts as a standard contact.
                return user_group == USER_IS_A_GROUP;
            }
        }
        /// <summary>
        /// Visibile solo se il contatto è un gruppo, opposto di AvatarStandard
        /// </summary>
        public Visibility AvatarGroup
        {
            get
            {
                // AvatarGroup and AvatarStandard are exact opposites, so exactly one avatar layer
                // is visible.
                if (!IsAGroup)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Visibile solo se il contatto non è un gruppo, opposto di AvatarGroup
        /// </summary>
        public Visibility AvatarStandard
        {
            get
            {
                if (!IsAGroup)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        #endregion
        #region Status
        /// <summary>
        /// Valore costante vecchio dello Status, utilizzato per ottenere le immagini inizialmente
        /// </summary>
        Dictionary<int, string> StatusImage = new Dictionary<int, string>
        {
            {0, "pack://application:,,,/ChatWpfLibrary;component/images/icn_status_offline.png"},
            {1, "pack://application:,,,/ChatWpfLibrary;component/images/icn_status_online.png"},
            {2, "pack://application:,,,/ChatWpfLibrary;component/images/icn_status_busy.png"},
            {3, "pack://application:,,,/ChatWpfLibrary;component/images/icn_status_in_conf.png"},
            {4, "pack://application:,,,/ChatWpfLibrary;component/images/icn_status_in_conf.png"},
            {102, "pack://application:,,,/ChatWpfLibrary;component/images/icn_status_not_available.png"},
            {101, "pack://application:,,,/ChatWpfLibrary;component/images/icn_status_away.png"}
        };
        /// <summary>
        /// Dictionary dell'oggetto con il testo dello status dell'utente
        /// </summary>
        Dictionary<int, string> StatusText = new Dictionary<int, string>
        {
            { 0, "offline" },
            { 1, "online" },
            { 2, "do not disturb" },
            { 3, "conference" },
            { 4, "conference" },
            { 102, "not available" },
            { 101, "not present" },
        };
        /// <summary>
        /// indica lo stato di online di un contatto
        /// </summary>
        /// <returns>
        /// 0: offline, 1: online, 2: in DND, 3: in Conferenza, 101: away, -1: error
        /// inizialmente (-1) error
        /// </returns>
        private int _Status = -1;
        /// <summary>
        /// -1 means the status is not known yet, and the GetStatusText getter treats it as a cue to
        /// fetch it.
        /// </summary>
        public int Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
                string? statustxt;
                // TryGetValue leaves null on a miss, so an unknown code falls back to the entry
                // that ElementAt(Count - 1) returns from each table.
                StatusText.TryGetValue(value, out statustxt);
                // Assigning through the property raises PropertyChanged for GetStatusText.
                this.GetStatusText = statustxt ?? StatusText.ElementAt(StatusText.Count - 1).Value;

                string? imagestatus;
                StatusImage.TryGetValue(value, out imagestatus);
                // The index is taken from StatusText.Count; both tables have seven entries, so it
                // points at the same position.
                this.GetStatusImage = imagestatus ?? StatusImage.ElementAt(StatusText.Count - 1).Value;
            }
        }
        #region Porta
        /// <summary>
        /// Corrisponde alla porta del owner_id
        /// </summary>
        public int portal_id { get; set; }
        #endregion
        #region GetStatusText
        private string _getStatusText = "";
        public string GetStatusText
        {
            get
            {
                // The fetched value is stored straight into _Status without going through the
                // setter. If the delegate returns -1 again, the next read asks it again.
                if (_Status == -1)
                {
                    _Status = ChatWpfLibrary.Connectors.DelegateClass.GetContactStatusHandler.Invoke(dbid, portal_id);
                }

                // Text and image are looked up again on every read, so they always follow the
                // current _Status, including a code just fetched.
                StatusText.TryGetValue(_Status, out _getStatusText);
                if (_getStatusText == null)
                {
                    _getStatusText = this.StatusText.ElementAt(this.StatusText.Count - 1).Value;
                }
                // The out argument writes the field directly, so the image is assigned again
                // through the property below to raise its change notice.
                StatusImage.TryGetValue(_Status, out _getStatusImage);
                if (_getStatusImage == null)
                {
                    _getStatusImage = this.StatusImage.ElementAt(this.StatusText.Count - 1).Value;
                }
                // Every read of GetStatusText therefore also raises PropertyChanged for
                // GetStatusImage.
                this.GetStatusImage = _getStatusImage;
                return _getStatusText;
            }
            set
            {
                _getStatusText = value;
                OnPropertyChangedName("GetStatusText");
            }
        }
        #endregion
        #region GetStatusImage
        /// <summary>
        /// The offline icon is shown until a status is set or fetched.
        /// </summary>
        private string _getStatusImage = "pack://application:,,,/ChatWpfLibrary;component/images/icn_status_offline.png";
        public string GetStatusImage
        {
            get
            {
                return _getStatusImage;
            }
            set
            {
                _getStatusImage = value;
                OnPropertyChangedName("GetStatusImage");
            }
        }
        #endregion
        #endregion
        #region LastMessage
        /// <summary>
        /// Assigning a new LastMessage raises no change notice.
        /// </summary>
        public MessageModel LastMessage { get; set; }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void OnPropertyChangedName(string name)
        {

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public ChatManager ChatManager
        {
            get
            {
                // Reads ChatManager.Instance on each access instead of keeping a reference.
                return ChatManager.Instance;
            }
        }
        #region Costructor
        /// <summary>
        /// A new contact starts unselected, with the white colour, status -1 and the offline icon.
        /// </summary>
        public ContactModel()
        {

        }

        #endregion
    }
}
