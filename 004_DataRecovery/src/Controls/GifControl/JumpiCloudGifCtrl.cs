/*
 * Defines two plain data holders: routed event arguments that carry an Exception in a public
 * field, and a set of public request, stream and buffer fields for a web read.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Animation;

namespace DataRecovery.Controls.GifControl
{
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException;

        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        {
        }
    }

    public class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }
}
