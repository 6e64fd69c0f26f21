/*
 * Shows installer errors as a list of message rows, each a grid with a 32-pixel icon, wrapped
 * text, an optional clickable link and a Copy context menu that puts the row's plain text on the
 * clipboard. SetError fills the list from an ErrorPageInfo on the UI thread and decides whether
 * the extra button appears and what it runs. ResetState empties the list and restores the button's
 * default label. Rows accumulate across SetError calls until ResetState clears them. The extra
 * button's handler is kept in lastEvent, so each SetError or ResetState detaches the previous
 * handler before another is attached and one click never runs several handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InstInterface;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Grid that puts the icon and the message text in the same cell; the text's 40-pixel left
    /// margin keeps it clear of the 32-pixel-wide icon drawn at the top left.
    /// </summary>
    class ErrorPageMessageContainer : Grid
    {
        private TextBlock errorMessage;
        private Image icon;
        /// <summary>
        /// Plain-text copy of what the row shows, built up in MessageInit and used by the Copy menu
        /// item; it starts null, and appending to null yields just the appended text.
        /// </summary>
        string fullMessage;
        public ErrorPageMessageContainer(string message, string iconName, string link = null)
        {
            var copyMenu = new ContextMenu();

            var copyMenuItem = new MenuItem();

            copyMenuItem.Click += Copy_Click;
            copyMenuItem.Header = "Copy";
            copyMenu.Items.Add(copyMenuItem);
            // The menu is attached to the whole grid, so right-clicking either the icon or the
            // text offers Copy.
            ContextMenu = copyMenu;

            errorMessage = new TextBlock();
            icon = new Image();

            MessageInit(message, link);
            ImageInit(iconName);

            Children.Add(errorMessage);
            Children.Add(icon);
        }
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.Clear();
            Clipboard.SetText(fullMessage);
        }

        private void MessageInit(string message, string link)
        {
            errorMessage.TextWrapping = TextWrapping.Wrap;
            errorMessage.Foreground = Brushes.Black;
            errorMessage.FontSize = 16;
            errorMessage.Margin = new Thickness(40, 0, 0, 12);
            errorMessage.VerticalAlignment = VerticalAlignment.Top;
            errorMessage.Inlines.Add(message);
            fullMessage += message;
            if (link != null)
            {
                var hyperlink = new Hyperlink();
                hyperlink.Inlines.Add(link);
                // Opening the link hands the string to Process.Start; any failure, such as no
                // program able to open it, is logged instead of escaping the click handler.
                hyperlink.Click += delegate (object sender, RoutedEventArgs e)
                {
                    try
                    {
                        Logger.Write("Open an external link " + link);
                        System.Diagnostics.Process.Start(link);
                    }
                    catch (Exception c)
                    {
                        Logger.Write("Error opening link:" + c.Message, c);
                    }
                };
                errorMessage.Inlines.Add("Please follow the link for manual installation:");
                errorMessage.Inlines.Add(hyperlink);
                // The copied text joins the prompt and the link with no separator, so for a link
                // "x" it ends with "installation:x".
                fullMessage += "Please follow the link for manual installation:" + link;
            }
        }

        private void ImageInit(string name)
        {
            // iconName is appended to a pack URI, so it must name a resource inside the Installer
            // assembly's Resources folder, such as the cancel.png that ErrorPage passes.
            Uri uri = new Uri("pack://application:,,,/Installer;component/Resources/" + name);
            icon.Source = new BitmapImage(uri);
            icon.Stretch = Stretch.Fill;
            icon.HorizontalAlignment = HorizontalAlignment.Left;
            icon.VerticalAlignment = VerticalAlignment.Top;
            icon.Width = 32;
            icon.Height = 32;
        }

    }
    /// <summary>
    /// Interaction logic for ErrorPage.xaml
    /// </summary>
    public partial class ErrorPage : Page, IPage
    {
        private PageControl control;
        private PageName id;

        private string link;

        private PageName senderId;
        private RoutedEventHandler lastEvent;
        /// <summary>
        /// Always true, so the page is treated as needing work even though DoWork does nothing.
        /// </summary>
        public bool IsWorkNeeded()
        {
            return true;
        }
        public ErrorPage()
        {
            InitializeComponent();
            title.Text = "Exception header";
            closeButton.Content = "Close";
            additionalButton.Content = "Redo";
        }

        /// <summary>
        /// Keeps the PageControl that the exit and Redo buttons navigate through and tags the page
        /// as PageName.Error.
        /// </summary>
        public ErrorPage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.Error;
        }

        public void DoWork()
        {
        }

        public void SetError(ErrorPageInfo errorInfo, PageName sender)
        {
            // Recorded before the dispatcher call; the default Redo handler later sends the user
            // back to this page.
            senderId = sender;
            // Dispatcher.Invoke runs the UI changes synchronously on the page's thread, so
            // SetError may be called from a worker thread and returns only after the rows are
            // built.
            Dispatcher.Invoke(new Action(() =>
            {
                Logger.Write("SetError");
                if (lastEvent != null)
                {
                    // Removes the handler attached by the previous SetError; without this, a
                    // second error would leave the old and the new action both firing on one
                    // click.
                    additionalButton.Click -= lastEvent;
                }
                title.Text = errorInfo.Title;
                // With IsManyMessages each entry in Messages becomes its own row; otherwise the
                // single Message and ExternalLink make one row. Both branches use cancel.png as
                // the icon.
                if (errorInfo.IsManyMessages)
                {
                    Logger.Write("ErrorInfo: "+errorInfo.Messages.Count.ToString());
                    foreach (var messageStruct in errorInfo.Messages)
                    {
                        CreateSingleError(messageStruct.Message, messageStruct.ExternalLink, "cancel.png");
                    }
                }
                else
                {
                    CreateSingleError(errorInfo.Message, errorInfo.ExternalLink, "cancel.png");
                }

                // The extra button shows when the error can be retried or a custom action is
                // given; a custom action replaces the default Redo handler, and a non-null
                // AdditionalButtonName replaces the label.
                if (errorInfo.IsRepeatable || errorInfo.AdditionalButtonAction != null)
                {
                    additionalButton.Visibility = Visibility.Visible;
                    if (errorInfo.AdditionalButtonName != null)
                    {
                        additionalButton.Content = errorInfo.AdditionalButtonName;
                    }
                    if (errorInfo.AdditionalButtonAction == null)
                    {
                        lastEvent = new RoutedEventHandler(additionalButton_Click);
                        additionalButton.Click += lastEvent;
                    }
                    else
                    {
                        lastEvent = errorInfo.AdditionalButtonAction;
                        additionalButton.Click += lastEvent;
                    }
                }
                else
                {
                    additionalButton.Visibility = Visibility.Hidden;
                }
            }));
        }


        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            // Ends the installation as failed through the page controller.
            control.ExitWithError();
        }

        private void additionalButton_Click(object sender, RoutedEventArgs e)
        {
            // Default Redo action: navigates back to the page that reported the error so it runs
            // again.
            control.NextPage(senderId);
        }

        public void ResetState()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (lastEvent != null)
                {
                    additionalButton.Click -= lastEvent;
                }
                // Clears the rows left by earlier SetError calls, which only ever add rows.
                errorsList.Items.Clear();
                // Restores the default label in case AdditionalButtonName replaced it; the
                // button's visibility stays as the last SetError left it.
                additionalButton.Content = "Redo";
                Logger.Write("ResetState");
            }));
        }

        public void CreateSingleError(String message, String link, string iconName)
        {
            var messageContainer = new ErrorPageMessageContainer(message, iconName, link);
            // Each row is a fixed 200 pixels tall, whatever the length of its text.
            messageContainer.Height = 200;
            messageContainer.HorizontalAlignment = HorizontalAlignment.Left;
            messageContainer.VerticalAlignment = VerticalAlignment.Top;
            messageContainer.Visibility = Visibility.Visible;
            errorsList.Items.Add(messageContainer);
        }

        public void Pause()
        {
            
        }

        public void Continue()
        {

        }

        public void Prepare(object param = null)
        {
        }
    }
}
