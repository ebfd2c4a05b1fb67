/*
 * Entry point that logs the process bitness, prepares AppKit and OpenTK's Cocoa layer, then runs
 * the application loop.
 */
using System;
namespace SolbeTec
{
	public class MacMain
	{   
		public MacMain ()
		{
		
		}
		
		[STAThread()]
		public static void Main (string[] args)
		{
            System.Console.WriteLine("Starting {0}-bit application.", 8 * System.IntPtr.Size);
            AppKit.NSApplication.Init();
            OpenTK.Platform.MacOS.Cocoa.impl = new Cocoa();

			AppKit.NSApplication.Main (args);
		}  

	}
}
