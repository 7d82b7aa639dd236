/*
 * Reads the data context of the element a frame shows, either directly or through a window whose
 * content is a frame, and empties a frame's back history.
 */
using System.Windows.Controls;

namespace System.Windows
{
	public static class WindowExtensions
	{
		public static object GetDataContext(this Window window)
		{
			if(window.Content is Frame frame)
			{
				return frame.GetDataContext();
			}

			return null;
		}
	}
}

namespace System.Windows.Controls
{
	public static class FrameExtensions
	{
		public static object GetDataContext(this Frame frame)
		{
			if(frame.Content is FrameworkElement page)
			{
				return page.DataContext;
			}

			return null;
		}
		public static void CleanNavigation(this Frame frame)
		{
			// Each pass drops the newest back entry until none remain.
			while(frame.CanGoBack)
			{
				frame.RemoveBackEntry();
			}
		}
	}
}
