/*
 * Plain value types that carry content to the error page: a title with one message or a list of
 * message and link pairs, whether a retry is offered, and an optional extra button with its click
 * handler.
 */
using System.Collections.Generic;
using System.Windows;

namespace InstHostWpf.Forms
{
    public struct UninstallMessageInfo
    {
        public bool IsUninstallMode { get; set; }
    }

    public struct MessageStruct
    {
        public string Message { get; set; }
        public string ExternalLink { get; set; }
    }

    public struct ErrorPageInfo
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public bool IsRepeatable { get; set; }
        public string ExternalLink { get; set; }
        public bool IsManyMessages { get; set; }
        public List<MessageStruct> Messages { get; set; }
        public string AdditionalButtonName { get; set; }
        public RoutedEventHandler AdditionalButtonAction { get; set; }
    }
}
