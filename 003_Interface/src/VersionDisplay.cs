/*
 * Shows the application version in the player window's title through Windows user32 calls.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Adds the application version to the window title
/// </summary>
public class VersionDisplay : MonoBehaviour {
	 
	[DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetWindowText(IntPtr hwnd, string lpString);

		private void Start()
		{
			// Finds the window by Unity's player window class and the product name as title; with
			// no match FindWindow returns a zero handle.
			SetWindowText(FindWindow("UnityWndClass", Application.productName), Application.productName + " - v" + Application.version);
		}

}
