/*
 * Shows modal error dialogs from UI code: a database result opens a dialog only when it is null or
 * unsuccessful, and the window overload reuses the element overload through the window's content.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.DBWrapper;
using System.Threading.Tasks;

namespace Velrero.Client.Helpers {
	public static class Messages {
		public static async Task ShowMessageAsync(this FrameworkElement element, DB.Result result) {
			if (result == null || !result.Success) {
				await ShowErrorAsync(element, "Error", result?.ErrorMessage ?? "");
			}
		}

		public static async Task ShowErrorAsync(this FrameworkElement element, string title, string content) {
			ArgumentNullException.ThrowIfNull(element);

			// XamlRoot must come from an element already in the visual tree, because the dialog
			// uses it to decide where to appear.
			var dlg = new ContentDialog
			{
				XamlRoot = element.XamlRoot,
				Title = title,
				Content = content,
				CloseButtonText = "OK",
				DefaultButton = ContentDialogButton.Close
			};

			await dlg.ShowAsync();
		}

		public static Task ShowErrorAsync(this Window window, string title, string content) {
			ArgumentNullException.ThrowIfNull(window);

			var element = window.Content as FrameworkElement
						  ?? throw new InvalidOperationException("Window.Content is not a FrameworkElement.");

			return element.ShowErrorAsync(title, content);
		}
	}
}
