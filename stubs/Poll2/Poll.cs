// Stand-in for the maker's Poll2 library: the poll card of a poll message (question and answers).
using System.Windows;
using System.Windows.Controls;

namespace Poll2
{
    public class Poll : UserControl
    {
        /// <summary>
        /// answers are (text, index); null shows only the question. sn (the message's) keeps each poll's choices a group of their own.
        /// </summary>
        public Poll(List<(string, int)> answers, string question, int sn)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = question, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
            if (answers != null)
            {
                foreach ((string text, int index) in answers)
                {
                    panel.Children.Add(new RadioButton { Content = text, Tag = index, GroupName = "poll_" + sn, Margin = new Thickness(0, 2, 0, 2) });
                }
            }
            Content = panel;
        }
    }
}
