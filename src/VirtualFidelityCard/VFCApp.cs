/*
 * Application class that builds the shared services once per process and exposes them as statics.
 * The constructor first sets the thread culture to Italian. It then creates the objects in
 * dependency order: UI, API calls, runner, utilities, initialised customer data and accounts. Jobs
 * comes last because it takes all of them.
 */
using System;
using System.Globalization;
using System.Net.Http;
using Android.Support.V4.App;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace VirtualFidelityCard
{
	[Application]
	public class VFCApp: Android.App.Application
	{
		public static FidelityCardMobileLibrary.API.CustomerGlobalData FCData;
		public static FidelityCardMobileLibrary.Jobs.CustomerJobs Jobs;
		public static FidelityCardMobileLibrary.CustomerUtils Utils;
		public static PlatformSpecific.AndroidCustomerUserInterface UI;

		public static PlatformSpecific.AndroidAPIRunner ApiRunner;
		public static FidelityCardMobileLibrary.API.APICalls API;
		public static PlatformSpecific.AndroidAccountManager AccountManager;

		/// <summary>
		/// Each activity calls this so that the runner and UI act on whichever activity is
		/// currently in front.
		/// </summary>
		public static void SetFragmentActivity(Android.Support.V4.App.FragmentActivity frag)
		{
			ApiRunner.SetFragmentActivity(frag);
			UI.SetFragmentActivity(frag);
		}

		public VFCApp(IntPtr handle, JniHandleOwnership transfer)
		: base(handle, transfer)
		{
			// Sets the culture only for the thread running the constructor; it drives formatting
			// such as C2 currency on that thread.
			System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT"); 
			System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT"); 

			UI = new PlatformSpecific.AndroidCustomerUserInterface();
			API = new FidelityCardMobileLibrary.API.APICalls();
			ApiRunner = new PlatformSpecific.AndroidAPIRunner(UI);
			Utils = new PlatformSpecific.AndroidCustomerUtils(UI);
			FCData = new FidelityCardMobileLibrary.API.CustomerGlobalData(Utils);
			FCData.Init();
			AccountManager = new PlatformSpecific.AndroidAccountManager(UI);

			Jobs = new FidelityCardMobileLibrary.Jobs.CustomerJobs(UI, ApiRunner, API, FCData, Utils, AccountManager);
		}

		public override void OnCreate () {
			base.OnCreate();
		}			
	}
}
