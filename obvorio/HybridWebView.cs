/*
 * A WebView with a bindable Uri and a single string callback that InvokeAction forwards data to.
 */
using Xamarin.Forms;
using System;

namespace obvorio
{
	public class HybridWebView : WebView
	{
		public static readonly BindableProperty UriProperty = BindableProperty.Create(
			"Uri", typeof(string), typeof(HybridWebView), default(string));

		Action<string> action;

        public string Uri
		{
			get { return (string)GetValue(UriProperty); }
			set { SetValue(UriProperty, value); }
		}

		/// <summary>
		/// Replaces any earlier callback; only one is held.
		/// </summary>
		public void RegisterAction(Action<string> callback)
		{
			action = callback;
		}

		public void Cleanup()
		{
			action = null;
		}

		public void InvokeAction(string data)
		{
			// Skips the call when the callback is cleared or the data is null.
			if (action == null || data == null)
			{
				return;
			}
			action.Invoke(data);
		}
	}
}
