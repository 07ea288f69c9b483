/*
 * Starts the program by opening Form1 and running its message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace melridex
{
	internal sealed class Program
	{
		/// <summary>
		/// Windows Forms dialogs and the clipboard need a single-threaded COM apartment.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			// Blocks until Form1 closes, then Main returns.
			Application.Run(new Form1());
		}
	}
}
