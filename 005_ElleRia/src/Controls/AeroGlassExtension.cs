using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ElleRia.Controls
{
	/// <summary>
	/// Class to enable vista windows with translucent glass behind an area of the window
	/// </summary>
	public class AeroGlassExtension
	{
		/// <summary>
		/// Default margin width size in pixels
		/// </summary>
		public static int DefaultMargin = 4;

		/// <summary>
		/// This structure is required as a parameter for DwmExtendFrameIntoClientArea
		/// </summary>
		public struct MARGINS
		{
			/// <summary>
			/// Width of left border that retains its size.
			/// </summary>
			public int cxLeftWidth;

			/// <summary>
			/// Width of right border that retains its size.
			/// </summary>
			public int cxRightWidth;

			/// <summary>
			/// Height of top border that retains its size.
			/// </summary>
			public int cyTopHeight;

			/// <summary>
			/// Height of bottom border that retains its size.
			/// </summary>
			public int cyBottomHeight;
		}

		/// <summary>
		/// This function extends the glass frame into the client area of a specified window for Vista platforms.
		/// </summary>
		/// <param name="hwnd">The handle to the window for which the glass frame is to extend into the client area.</param>
		/// <param name="pMarInset">The margins to use when extending the glass frame into the client area.</param>
		/// <returns>zero if successful, an error code otherwise </returns>
		[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
		public static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);

		/// <summary>
		/// The DwmIsCompositionEnabled function indicates whether the Desktop Window Manager (DWM) composition is enabled.
		/// </summary>
		/// <param name="en">Composition state information</param>
		/// <returns>zero if successful, an error code otherwise</returns>
		[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
		private static extern int DwmIsCompositionEnabled(ref int en);

		/// <summary>
		/// This method extends the glass frame based on the thickness.
		/// </summary>
		/// <param name="window">Window being extended</param>
		/// <param name="thickness">Thickness of the margins to be extended</param>
		public static void ExtendGlass(Window window, Thickness thickness)
		{
			// Without dwmapi.dll, the DllNotFoundException is swallowed and the window background
			// is left untouched.
			try
			{
				// we have to figure out if the DwmComposition is enabled
				int compEnabled = 0;
				// The return code is ignored; if the call does not set compEnabled it stays 0 and
				// the opaque branch is taken.
				DwmIsCompositionEnabled(ref compEnabled);

				// is this attribute supported on this operating system
				if (Environment.OSVersion.Version.Major > 5 && compEnabled > 0)
				{
					// get the window handle and create the margin struct to hold the values

					WindowInteropHelper helper = new WindowInteropHelper(window);
					// The window must already have a handle; before that, FromHwnd has no source
					// to return.
					HwndSource hWndSrc = HwndSource.FromHwnd(helper.Handle);
					// Both the HWND composition background and the WPF Background must be
					// transparent, or the glass area is painted over.
					hWndSrc.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;

					MARGINS margins;

					// get the dpi values of the system.
					Graphics graphics = Graphics.FromHwnd(hWndSrc.Handle);
					// WPF thickness is in device-independent units of 1/96 inch, while DWM margins
					// are in physical pixels. At 144 DPI the factor is 1.5, so a Left of 10
					// becomes 15 pixels.
					float dpix = graphics.DpiX / 96f;
					float dpiy = graphics.DpiY / 96f;

					// The cast truncates, so a thickness of 3 at a factor of 1.5 gives 4 pixels,
					// not 5.
					margins.cxLeftWidth = (int)(thickness.Left * dpix);
					margins.cxRightWidth = (int)(thickness.Right * dpix);
					margins.cyBottomHeight = (int)(thickness.Bottom * dpiy);
					margins.cyTopHeight = (int)(thickness.Top * dpiy);

					window.Background = System.Windows.Media.Brushes.Transparent;
					DwmExtendFrameIntoClientArea(hWndSrc.Handle, ref margins);
				}
				else
				{
					// Without composition, the window falls back to the system window brush so
					// content stays readable.
					window.Background = System.Windows.SystemColors.WindowBrush;
				}
			}
			catch (DllNotFoundException)
			{
			}
		}

		/// <summary>
		/// This method extends the all of the glass within the window
		/// </summary>
		/// <param name="window">Window to be extended</param>
		public static void AllGlass(Window window)
		{
			try
			{
				// we have to figure out if the DwmComposition is enabled
				int compEnabled = 0;
				DwmIsCompositionEnabled(ref compEnabled);

				// is this attribute supported on this operating system
				if (Environment.OSVersion.Version.Major > 5 && compEnabled > 0)
				{
					// get the window handle and create the margin struct to hold the values

					WindowInteropHelper helper = new WindowInteropHelper(window);
					HwndSource hWndSrc = HwndSource.FromHwnd(helper.Handle);
					hWndSrc.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;

					MARGINS margins;

					// get the dpi values of the system.
					Graphics graphics = Graphics.FromHwnd(hWndSrc.Handle);
					float dpix = graphics.DpiX / 96f;
					float dpiy = graphics.DpiY / 96f;

					// A margin of -1 makes DWM extend the glass over the whole client area, so the
					// DPI factors play no part here.
					margins.cxLeftWidth = -1;
					margins.cxRightWidth = -1;
					margins.cyBottomHeight = -1;
					margins.cyTopHeight = -1;

					window.Background = System.Windows.Media.Brushes.Transparent;
					DwmExtendFrameIntoClientArea(hWndSrc.Handle, ref margins);
				}
				else
				{
					window.Background = System.Windows.SystemColors.WindowBrush;
				}
			}
			catch (DllNotFoundException)
			{
			}
		}
	}
}
