/*
 * Copies the screen pixels inside a window's rectangle into a new bitmap, for the desktop, the
 * foreground window or any handle. CaptureWindow asks user32 for the window's screen rectangle and
 * reads that area of the screen, so anything lying over the window there is captured too.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

public sealed class ScreenCapture
{
	/// <summary>
	/// Matches the four-integer rectangle layout that GetWindowRect fills.
	/// </summary>
	private struct NativeRect
	{
		public int Left;

		public int Top;

		public int Right;

		public int Bottom;
	}

	[DllImport("user32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi)]
	private static extern IntPtr GetForegroundWindow();

	[DllImport("user32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi, CharSet = CharSet.Auto, ExactSpelling = true)]
	public static extern IntPtr GetDesktopWindow();

	[DllImport("user32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Winapi)]
	private static extern IntPtr GetWindowRect(IntPtr hWnd, ref ScreenCapture.NativeRect rect);

	public ScreenCapture()
	{
	}

	/// <summary>
	/// Returns the Bitmap from CaptureWindow, typed as Image.
	/// </summary>
	public static Image CaptureDesktop()
	{
		return ScreenCapture.CaptureWindow(ScreenCapture.GetDesktopWindow());
	}

	public static Bitmap CaptureForegroundWindow()
	{
		return ScreenCapture.CaptureWindow(ScreenCapture.GetForegroundWindow());
	}

	public static Bitmap CaptureWindow(IntPtr hWnd)
	{
		ScreenCapture.NativeRect windowRect = default(ScreenCapture.NativeRect);
		ScreenCapture.GetWindowRect(hWnd, ref windowRect);
		// Width and height are the differences between the edges; for example, Left 100 and Right
		// 900 give 800 pixels.
		Rectangle rect = new Rectangle(windowRect.Left, windowRect.Top, windowRect.Right - windowRect.Left, windowRect.Bottom - windowRect.Top);
		Bitmap bitmap = new Bitmap(rect.Width, rect.Height);
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			graphics.CopyFromScreen(new Point(rect.Left, rect.Top), Point.Empty, rect.Size);
		}
		return bitmap;
	}
}
