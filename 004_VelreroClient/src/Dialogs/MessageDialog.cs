/*
 * Extension methods that show a ContentDialog from any FrameworkElement or Window and route every
 * overload into ShowDialogAsync. ShowDialogAsync holds a one-slot semaphore, so dialogs opened
 * through these helpers appear one after another rather than at once. While the platform throws
 * the COMException matching DialogAlreadyOpenHResult, it waits and rebuilds the dialog. The Window
 * overloads borrow the XamlRoot of Window.Content, and the DB.Result overload shows a dialog only
 * for a missing or failed result.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Data.Database;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Velrero.Client.Dialogs
{

    public static class MessageDialog
    {

        /// <summary>
        /// Pause between attempts when ShowAsync reports the DialogAlreadyOpenHResult error.
        /// </summary>
        static readonly TimeSpan DialogRetryDelay = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Initial and maximum count of 1, so only one ShowDialogAsync call at a time gets past
        /// WaitAsync; later callers queue in the order they wait.
        /// </summary>
        static readonly SemaphoreSlim DialogLock = new(1, 1);
        const int DialogAlreadyOpenHResult = unchecked((int)0x80000019);

        /// <summary>
        /// A successful result shows nothing, while a null result shows an "Error" dialog with
        /// empty content.
        /// </summary>
        public static async Task ShowMessageAsync(this FrameworkElement element, DB.Result result)
        {

            if (result == null || !result.Success)
                await element.ShowMessageAsync("Error", result?.ErrorMessage ?? "");

        }


        /// <summary>
        /// Only a close button is given, so GetDefaultButton makes "OK" the default.
        /// </summary>
        public static async Task ShowMessageAsync(this FrameworkElement element, string title, string content)
        {
            await ShowDialogAsync(element, title, content, primaryButtonText: null, secondaryButtonText: null, closeButtonText: "OK");
        }

        /// <summary>
        /// Returns which button was pressed; blank primary or close text throws before any dialog
        /// is queued.
        /// </summary>
        public static Task<ContentDialogResult> ShowQuestionAsync(this FrameworkElement element, string title, string content, string primaryButtonText, string closeButtonText, string secondaryButtonText = null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(primaryButtonText);
            ArgumentException.ThrowIfNullOrWhiteSpace(closeButtonText);

            return ShowDialogAsync(element, title, content, primaryButtonText, secondaryButtonText, closeButtonText);
        }

        public static Task ShowMessageAsync(this Window window, string title, string content)
        {
            ArgumentNullException.ThrowIfNull(window);

            // The dialog needs the XamlRoot of a FrameworkElement, so any other kind of content
            // cannot host it.
            if (window.Content is not FrameworkElement element)
                throw new InvalidOperationException("Window.Content is not a FrameworkElement.");

            return element.ShowMessageAsync(title, content);
        }

        public static Task<ContentDialogResult> ShowQuestionAsync(this Window window, string title, string content, string primaryButtonText, string closeButtonText, string secondaryButtonText = null)
        {
            ArgumentNullException.ThrowIfNull(window);

            if (window.Content is not FrameworkElement element)
                throw new InvalidOperationException("Window.Content is not a FrameworkElement.");

            return element.ShowQuestionAsync(title, content, primaryButtonText, closeButtonText, secondaryButtonText);
        }

        private static async Task<ContentDialogResult> ShowDialogAsync(FrameworkElement element, string title, string content, string primaryButtonText = null, string secondaryButtonText = null, string closeButtonText = null)
        {
            ArgumentNullException.ThrowIfNull(element);

            // Acquired before the try, so the finally releases only a slot this call actually
            // holds.
            await DialogLock.WaitAsync();

            try
            {
                while (true)
                {
                    // Checked on every pass, so an element that leaves the visual tree while a
                    // retry is waiting ends the loop with None instead of throwing.
                    if (element.XamlRoot == null)
                        return ContentDialogResult.None;

                    // A fresh dialog is built on each attempt.
                    ContentDialog dialog = new()
                    {
                        XamlRoot = element.XamlRoot,
                        Title = title,
                        Content = content,
                        DefaultButton = GetDefaultButton(primaryButtonText, secondaryButtonText, closeButtonText)
                    };

                    // Blank text is left unset, and ContentDialog then hides that button.
                    if (!string.IsNullOrWhiteSpace(primaryButtonText))
                        dialog.PrimaryButtonText = primaryButtonText;

                    if (!string.IsNullOrWhiteSpace(secondaryButtonText))
                        dialog.SecondaryButtonText = secondaryButtonText;

                    if (!string.IsNullOrWhiteSpace(closeButtonText))
                        dialog.CloseButtonText = closeButtonText;

                    try
                    {
                        return await dialog.ShowAsync();
                    }
                    catch (COMException ex) when (ex.HResult == DialogAlreadyOpenHResult)
                    {
                        await Task.Delay(DialogRetryDelay);
                    }
                }
            }
            finally
            {
                DialogLock.Release();
            }
        }

        /// <summary>
        /// Close wins over primary, then secondary, so for primary "Yes" and close "No", Enter
        /// chooses "No"; with all three blank, Primary is returned.
        /// </summary>
        private static ContentDialogButton GetDefaultButton(string primaryButtonText, string secondaryButtonText, string closeButtonText)
        {
            if (!string.IsNullOrWhiteSpace(closeButtonText))
                return ContentDialogButton.Close;

            if (!string.IsNullOrWhiteSpace(primaryButtonText))
                return ContentDialogButton.Primary;

            if (!string.IsNullOrWhiteSpace(secondaryButtonText))
                return ContentDialogButton.Secondary;

            return ContentDialogButton.Primary;
        }
    }
}
