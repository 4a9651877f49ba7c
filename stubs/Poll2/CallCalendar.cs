// Stand-in for the maker's Poll2 library: the card of a scheduled call (title, description, date, duration,
// participants) with a button to join or leave it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Poll2
{
    public class CallCalendar : UserControl
    {
        /// <summary>
        /// (participate, id): participate is true when the personal peer is not yet a participant.
        /// </summary>
        public event Action<bool, int> ClickAction;

        private readonly int id;
        private readonly Dispatcher dispatcher;
        private readonly int personalPeerId;
        private readonly List<int> partecipants = new List<int>();

        private readonly TextBlock titleText = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock descriptionText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock dateText = new TextBlock();
        private readonly TextBlock durationText = new TextBlock();
        private readonly TextBlock partecipantsText = new TextBlock();
        private readonly Button button = new Button { Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };

        public CallCalendar(int id, Dispatcher dispatcher, int personalPeerId)
        {
            this.id = id;
            this.dispatcher = dispatcher;
            this.personalPeerId = personalPeerId;

            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(titleText);
            panel.Children.Add(descriptionText);
            panel.Children.Add(dateText);
            panel.Children.Add(durationText);
            panel.Children.Add(partecipantsText);
            panel.Children.Add(button);
            Content = panel;

            button.Click += (sender, e) => ClickAction?.Invoke(!partecipants.Contains(this.personalPeerId), this.id);
            showPartecipants();
        }

        public void setTitleAndDescription(string title, string descr)
        {
            titleText.Text = title;
            descriptionText.Text = descr;
        }

        /// <summary>
        /// duration in minutes.
        /// </summary>
        public void setDateAndDuration(string date, int duration)
        {
            dateText.Text = date;
            durationText.Text = duration + " min";
        }

        /// <summary>
        /// Adds the peer when it is not a participant, removes it when it is.
        /// </summary>
        public void insertOrRemoveNewPartecipant(int peer)
        {
            if (!partecipants.Remove(peer))
                partecipants.Add(peer);
            dispatcher.Invoke(showPartecipants);
        }

        private void showPartecipants()
        {
            partecipantsText.Text = "Participants: " + partecipants.Count;
            button.Content = partecipants.Contains(personalPeerId) ? "Don't participate" : "Participate";
        }
    }
}
