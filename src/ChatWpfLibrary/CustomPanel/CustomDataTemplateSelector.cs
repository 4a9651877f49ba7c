using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.Domain.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ChatWpfLibrary;

/// <summary>
/// Picks the item template for a chat message from its kind and from whether it is outgoing. Every
/// resource key looked up below must resolve from the container, because FindResource throws when a
/// key is missing.
/// </summary>
public class CustomDataTemplateSelector : DataTemplateSelector
{
    private const int DATE_SEPARATOR = -2;
    private const int TYPE_MESSAGE_NORMAL = 0;

    private const int TYPE_MESSAGE_AUDIO = 103;
    private const int TYPE_MESSAGE_FILE = 104;
    private const int TYPE_MESSAGE_CONTACT = 3;

    private const int TYPE_MESSAGE_IMAGE = 101;
    private const int TYPE_MESSAGE_VIDEO = 102;
    private const int TYPE_MESSAGE_POSITION = 2;
    private const int COND_CHAT_KIND_ADDUSR = 20;
    private const int COND_CHAT_KIND_DELUSR = 21;
    private const int COND_CHAT_KIND_ADDADMIN = 22;
    private const int COND_CHAT_KIND_DELADMIN = 23;
    private const int COND_CHAT_KIND_ADDGRP = 24;
    private const int COND_CHAT_KIND_DELGRP = 25;
    private const int COND_CHAT_KIND_RENGRP = 26;
    private const int DELTA_IMAGE = 350;
    public TextBox textBox;
    private int owner_id = -1;
    private int peer_id = -1;
    private string startPathChat = "";

    public CustomDataTemplateSelector(int owner_id, int peer_id, string startChatPath)
    {
        this.owner_id = owner_id;
        this.peer_id = peer_id;
        this.startPathChat = startChatPath;
    }

    /// <summary>
    /// Outgoing messages get the personal template, incoming ones get the other template.
    /// </summary>
    private DataTemplate getTemplate(bool isOutgoing, DataTemplate personal, DataTemplate other)
    {
        if (!isOutgoing)
        {
            return other;
        }
        return personal;
    }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // Without a container there is nothing to resolve resources from, so null is returned and
        // WPF falls back to its default.
        if (container != null)
        {
            FrameworkElement frameworkElement = (FrameworkElement)container;
            DataTemplate personal = (DataTemplate)frameworkElement.FindResource("TemplateMessagePersonal");
            DataTemplate other = (DataTemplate)frameworkElement.FindResource("TemplateMessageOther");
            DataTemplate audioOther = (DataTemplate)frameworkElement.FindResource("TemplateAudioOther");
            DataTemplate audioPersonal = (DataTemplate)frameworkElement.FindResource("TemplateAudioPersonal");
            DataTemplate imageOther = (DataTemplate)frameworkElement.FindResource("TemplateImageOther");
            DataTemplate imagePersonal = (DataTemplate)frameworkElement.FindResource("TemplateImagePersonal");
            DataTemplate contactOther = (DataTemplate)frameworkElement.FindResource("TemplateContactOther");
            DataTemplate contactPersonal = (DataTemplate)frameworkElement.FindResource("TemplateContactPersonal");
            DataTemplate videoOther = (DataTemplate)frameworkElement.FindResource("TemplateVideoOther");
            DataTemplate videoPersonal = (DataTemplate)frameworkElement.FindResource("TemplateVideoPersonal");
            DataTemplate filePersonal = (DataTemplate)frameworkElement.FindResource("TemplateFilePersonal");
            DataTemplate fileOther = (DataTemplate)frameworkElement.FindResource("TemplateFileOther");
            DataTemplate messageGroup = (DataTemplate)frameworkElement.FindResource("MessageGroup");
            DataTemplate singleEmojiPersonal = (DataTemplate)frameworkElement.FindResource("TemplateSingleEmojiPersonal");
            DataTemplate singleEmojiOther = (DataTemplate)frameworkElement.FindResource("TemplateSingleEmojiOther");
            _ = (DataTemplate)frameworkElement.FindResource("Poll");
            _ = (DataTemplate)frameworkElement.FindResource("ScheduledCall");
            DataTemplate news = (DataTemplate)frameworkElement.FindResource("NewsTemplate");
            // Any item that is not a MessageModel throws InvalidCastException here. A null item
            // returns null.
            MessageModel messageModel = (MessageModel)item;
            if (messageModel == null)
            {
                return null;
            }
            // Outgoing means any sender other than peer_id, not only a sender equal to owner_id.
            bool isOutgoing = messageModel.src_id != peer_id;
            switch (messageModel.kind)
            {
                case TYPE_MESSAGE_NORMAL:
                    // The checks run in this order so setNews, which writes to the model, only
                    // runs after the tag and build checks pass. If the body cannot be parsed, the
                    // message falls through to the plain text templates.
                    if (messageModel.tag.EndsWith(Const.CUSTOM_MESSAGE_NEWS_TAG) && !Const.PRODUCTION && setNews(messageModel))
                    {
                        return news;
                    }
                    // The single-emoji template applies when one emoji match covers the whole
                    // text. For example, "👍" is a surrogate pair, so the match length 2 equals
                    // msg.Length 2. An empty msg also passes, since 0 == 0.
                    if (Emoji.Wpf.EmojiData.MatchOne.Match(messageModel.msg).Length == messageModel.msg.Length)
                    {
                        return getTemplate(isOutgoing, singleEmojiPersonal, singleEmojiOther);
                    }

                    return getTemplate(isOutgoing, personal, other);
                // Position messages reuse the image template.
                case TYPE_MESSAGE_POSITION:
                case TYPE_MESSAGE_IMAGE:
                    return getTemplate(isOutgoing, imagePersonal, imageOther);
                case TYPE_MESSAGE_CONTACT:
                    return getTemplate(isOutgoing, contactPersonal, contactOther);
                case TYPE_MESSAGE_AUDIO:
                    // Only .m4a files get the audio player; other audio is shown with the file
                    // template. The model is kept in Tag and the setup waits for Loaded, because
                    // the template's Image, Slider and TextBlocks exist only once the container is
                    // loaded.
                    if (messageModel.file_name.EndsWith(".m4a"))
                    {
                        frameworkElement.Tag = messageModel;
                        frameworkElement.Loaded += ItemContainerLoadedAudio;
                        return getTemplate(isOutgoing, audioPersonal, audioOther);
                    }

                    return getTemplate(isOutgoing, filePersonal, fileOther);
                case TYPE_MESSAGE_FILE:
                    return getTemplate(isOutgoing, filePersonal, fileOther);
                case TYPE_MESSAGE_VIDEO:
                    return getTemplate(isOutgoing, videoPersonal, videoOther);
                // Group events use one template whatever the direction.
                case COND_CHAT_KIND_ADDUSR:
                case COND_CHAT_KIND_DELUSR:
                case COND_CHAT_KIND_ADDADMIN:
                case COND_CHAT_KIND_DELADMIN:
                case COND_CHAT_KIND_ADDGRP:
                case COND_CHAT_KIND_DELGRP:
                case COND_CHAT_KIND_RENGRP:
                    return messageGroup;
            }
        }
        return null;
    }

    private void setPoll(MessageModel message)
    {
        // msg must be at least 16 characters or Substring throws. The remainder is split on "$|$".
        string poll = message.msg.Substring(16, message.msg.Length - 16);
        message.setListPoll(poll.Split("$|$"));
    }

    private bool setNews(MessageModel message)
    {
        string[] lines = message.msg.Split("\r");
        if (lines.Length < 4)
        {
            return false;
        }
        string image = lines[0];
        string titolo = lines[1];
        string testo = lines[2];
        string url = null;
        List<string> firma = new List<string>();
        for (int i = 3; i < lines.Length - 1; i++)
        {
            // A later "-i " line replaces an earlier one, and the stored url keeps its "-i "
            // prefix.
            if (lines[i].StartsWith("-i "))
            {
                url = lines[i];
            }
            else
            {
                firma.Add(lines[i]);
            }
        }
        // The peer id is the second-to-last "|" segment. For tag "n|42|t" the result is 42. With
        // fewer than 3 segments it stays -1. If the segment is not a number, TryParse sets it to
        // 0.
        string[] tagParts = message.tag.Split("|");
        int peer_tag_news_id = -1;
        if (tagParts.Length > 2)
        {
            int.TryParse(tagParts[^2], out peer_tag_news_id);
        }
        message.setNews(image, titolo, testo, firma, url, peer_tag_news_id);
        return true;
    }

    /// <summary>
    /// Detaches itself first, so a later Loaded on the same container builds no second player
    /// unless SelectTemplate hooks it again.
    /// </summary>
    private void ItemContainerLoadedAudio(object sender, RoutedEventArgs e)
    {
        FrameworkElement frameworkElement = (FrameworkElement)sender;
        frameworkElement.Loaded -= ItemContainerLoadedAudio;
        MessageModel message = frameworkElement.Tag as MessageModel;
        Image image = this.GetVisualChild<Image>(frameworkElement);
        AudioDownloadAnimation audioDownload = this.GetVisualChild<AudioDownloadAnimation>(frameworkElement);
        TextBlock progressText = this.GetVisualChild<TextBlock>(frameworkElement, "Progress_Text");
        TextBlock durationText = this.GetVisualChild<TextBlock>(frameworkElement, "Duration_Text");
        // The order is progress, then duration, because MediaPlayerSample reads index 0 as
        // progress and index 1 as duration.
        TextBlock[] timeTexts = new TextBlock[2] { progressText, durationText };
        Slider slider = this.GetVisualChild<Slider>(frameworkElement);
        try
        {
            string audioPathFromMsg = getAudioPathFromMsg(message);
            // An empty file_size falls back to the length on disk. Any other value must parse as
            // an int or it throws. The player compares this size with the file length to tell
            // whether the file is still downloading.
            int file_size = (message.file_size.Equals("") ? ((int)new System.IO.FileInfo(audioPathFromMsg).Length) : int.Parse(message.file_size));
            MediaPlayerSample mediaPlayerSample = new MediaPlayerSample(audioPathFromMsg, file_size, timeTexts, image, slider, message.src_id == owner_id, message.tag, peer_id, message.src_id, audioDownload);
            Logger.D("Set callback");
            image.MouseLeftButtonUp += mediaPlayerSample.PlayStopButton_Click;
            // Stored on the model so code holding the message can re-run initAudio once a download
            // finishes.
            message.ReInitAudio = mediaPlayerSample.ReInitAudio;
        }
        catch (Exception ex)
        {
            Logger.E(ex.StackTrace);
            Logger.E(ex.Message);
        }
        // Clears the model reference now that setup is done.
        frameworkElement.Tag = null;
    }

    private string getAudioPathFromMsg(MessageModel msg)
    {
        Logger.D("Return audio path - " + msg.FilePath);
        return msg.FilePath;
    }

    /// <summary>
    /// Depth-first search that returns the first T in child order, or null.
    /// </summary>
    private T GetVisualChild<T>(DependencyObject parent) where T : Visual
    {
        T result = null;
        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            Visual visual = (Visual)VisualTreeHelper.GetChild(parent, i);
            result = visual as T;
            if (result == null)
            {
                result = GetVisualChild<T>(visual);
            }
            if (result != null)
            {
                break;
            }
        }
        return result;
    }

    private T GetVisualChild<T>(DependencyObject parent, string nameObject) where T : Visual
    {
        T result = null;
        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            Visual visual = (Visual)VisualTreeHelper.GetChild(parent, i);
            result = visual as T;
            if (result == null)
            {
                result = GetVisualChild<T>(visual, nameObject);
            }

            if (result != null && (result as FrameworkElement).Name.Equals(nameObject))
            {
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Follows a fixed path (child 0, then child 0, then child 2) and copies that element's
    /// children from index 1 into two slots. That element must have at most three children.
    /// </summary>
    private T[] GetVisualChildren<T>(DependencyObject parent) where T : Visual
    {
        T[] array = new T[2];
        Visual visual = (Visual)VisualTreeHelper.GetChild((Visual)VisualTreeHelper.GetChild((Visual)VisualTreeHelper.GetChild(parent, 0), 0), 2);
        int childrenCount = VisualTreeHelper.GetChildrenCount(visual);
        for (int i = 1; i < childrenCount; i++)
        {
            Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
            array[i - 1] = child as T;
        }

        return array;
    }
}
