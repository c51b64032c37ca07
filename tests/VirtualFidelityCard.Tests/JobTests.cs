// One test per job of DESIGN.md, driven as a user would, with the rules that job rests on.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Widget;
using Xunit;

namespace VirtualFidelityCard.Tests
{
	/// <summary>
	/// Every test builds its own App, which starts a vendor server on a free port and a device in a
	/// new temp folder, and disposes it through using, so no account, token or preference carries
	/// over between tests; App also sets the process-wide VFC_API_URL variable, which is why the
	/// assembly turns test parallelization off.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// The exact tag list that mario.rossi's hub registration must end with; Job20 compares it
		/// verbatim both before and after a token exists, so any change in tag order or spelling on
		/// the device side fails those asserts.
		/// </summary>
		const string Tags = "cu_id:101,gr_id:1,re_id:10,ba_id:1,co_id:1,tg:android";
		/// <summary>
		/// The device address the seeded server links to an account (vfc2002, per Job03); App(Mac)
		/// makes a device with no saved account log in by this address at start.
		/// </summary>
		const string Mac = "02-00-00-00-00-01";

		/// <summary>
		/// With a fresh folder, no saved account and no MAC, the launcher has nothing to log in
		/// with and must stop on the empty form.
		/// </summary>
		[Fact]
		public void Job01_Start_ShowsLoginForm()
		{
			using var app = new App();
			var s = app.Screen();
			Assert.Equal("LoginActivity", app.Device.TopActivity);
			Assert.Contains("editTextUsername: EditText \"\"", s);
			Assert.Contains("buttonLogin: Button \"Accedi\"", s);
			// The business-code field stays hidden until a login answers that the user belongs to
			// several businesses, as RuleTests shows.
			Assert.DoesNotContain("editTextBAID", s);
			Assert.DoesNotContain("signInLayout", s);
		}

		// Without "store password" the next start shows the form with the username only.
		[Fact]
		public void Job02_ManualLogin_OpensCustomerTabs_NoAutoLoginWithoutStoredPassword()
		{
			using var app = new App();
			var s = app.Login("mario.rossi", "mario");
			Assert.Equal("CustomerFragmentActivity", app.Device.TopActivity);
			// The asterisk marks the selected tab, and the trailing newline proves the list ends
			// after Catalogo: this account has three tabs, while the MAC account in Job13 has
			// four.
			Assert.Contains("tabs: Carta* | Saldo | Catalogo\n", s);
			// Restart keeps Folder, so this checks what the device persisted: the username but,
			// without the checkbox, no password.
			app.Restart();
			s = app.Screen();
			Assert.Equal("LoginActivity", app.Device.TopActivity);
			Assert.Contains("editTextUsername: EditText \"mario.rossi\"", s);
			Assert.Contains("editTextPassword: EditText \"\"", s);
		}

		/// <summary>
		/// A known address opens vfc2002 directly; an unknown one gets the server's
		/// invalid-credentials message and must leave a usable form behind.
		/// </summary>
		[Theory]
		[InlineData(Mac, "Codice cliente: vfc2002")]
		[InlineData("02-00-00-00-00-99", "== alert: Nome utente o password non validi")]
		public void Job03_LoginByMac_WhenNoAccountSaved(string mac, string expected)
		{
			using var app = new App(mac);
			var s = app.Screen();
			bool ok = mac == Mac;
			Assert.Equal(ok ? "CustomerFragmentActivity" : "LoginActivity", app.Device.TopActivity);
			Assert.Contains(expected, s);
			// After a failed MAC login the form must be usable: the username field is present and
			// the sign-in layout is not hiding it.
			if (!ok)
			{
				Assert.Contains("editTextUsername: EditText", s);
				Assert.DoesNotContain("signInLayout", s);
			}
		}

		// The saved session has no token: the balance tab logs in again before loading.
		[Fact]
		public void Job04_AutoLogin_OpensCustomerScreen_ThenReLogsInBeforeLoading()
		{
			using var app = new App();
			// store: true ticks checkBoxStorePassword before tapping login, which is what lets the
			// restart skip the form.
			app.Login("mario.rossi", "mario", store: true);
			app.Restart();
			Assert.Equal("CustomerFragmentActivity", app.Device.TopActivity);
			// Seeing the loaded count with no alert shows that the balance call succeeded after
			// the automatic re-login.
			var s = app.Do("tab 1");
			Assert.Contains("#0 tvOperation: TextView \"Sconti (2)\"", s);
			Assert.DoesNotContain("== alert", s);
		}

		// Deleting the first account moves the second to index 0, where the next start finds it.
		[Fact]
		public void Job05_SavedAccounts_PickerDeletesAndSelects_ReindexingTheRest()
		{
			// Starting with Mac saves the vfc2002 account first, at index 0; logging out and then
			// logging in as mario with store saves a second account, so the next start has two to
			// choose from.
			using var app = new App(Mac);
			app.Do("menu menuItemLogout");
			app.Login("mario.rossi", "mario", store: true);
			app.Restart();
			var s = app.Screen();
			// With two saved accounts the start shows the picker instead of logging in
			// automatically.
			Assert.Contains("== dialog FragmentSelectAccount", s);
			Assert.Contains("#0 tvAdminDescription: TextView \"Circuito Negozi Uniti\"", s);
			Assert.Contains("#1 tvAdminDescription: TextView \"Bar Centrale\"", s);
			// The "row" command taps a button inside the given list row; after deleting row 0, Bar
			// Centrale must now sit at index 0.
			s = app.Do("row lvAccounts 0 btDeleteAccount");
			Assert.Contains("lvAccounts: ListView (1)", s);
			Assert.Contains("#0 tvAdminDescription: TextView \"Bar Centrale\"", s);
			s = app.Do("row lvAccounts 0 btSelectAccount");
			Assert.Contains("Codice cliente: vfc0001", s);
			app.Restart();
			Assert.Contains("Codice cliente: vfc0001", app.Screen());
		}

		// Bar Centrale shows its page on the first login only (ShowWebPageMode.OnFirstLogin).
		[Fact]
		public void Job06_CardTab_Code39Barcode_FullScreen_WebPageOnFirstLoginOnly()
		{
			using var app = new App();
			var s = app.Login("mario.rossi", "mario");
			// Both image views are checked by size: 4x4 for the downloaded card picture and 480x50
			// for the generated barcode.
			Assert.Contains("imageViewCard: ImageView 4x4", s);
			Assert.Contains("imageViewBarcode: ImageView 480x50", s);
			Assert.Contains("TextViewCardCode: TextView \"Codice cliente: vfc0001\"", s);
			Assert.Contains("browser: https://www.barcentrale.example/benvenuto", s);
			// The bitmap is copied into a Gray8 buffer for ZXing; casting each ARGB pixel to byte
			// keeps only its lowest 8 bits, which is enough because a barcode's pixels are black
			// or white.
			var bmp = ((BitmapDrawable)app.Device.FindView<ImageView>("imageViewBarcode").Drawable).Bitmap;
			var px = new byte[bmp.Width * bmp.Height];
			for (int y = 0; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++) px[y * bmp.Width + x] = (byte)bmp.GetPixel(x, y);
			var code = new ZXing.BarcodeReaderGeneric().Decode(new ZXing.RGBLuminanceSource(px, bmp.Width, bmp.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8));
			Assert.Equal(ZXing.BarcodeFormat.CODE_39, code.BarcodeFormat);
			// The barcode carries the card code in upper case, while the labels show it as
			// "vfc0001".
			Assert.Equal("VFC0001", code.Text);
			s = app.Do("tap imageViewBarcode");
			Assert.Contains("[ShowBarCodeActivity]", s);
			Assert.Contains("tvCardCode: TextView \"Codice carta: vfc0001\"", s);
			// A second round trip through the full-screen barcode checks that it can be reopened
			// and that back always returns to the customer screen.
			app.Do("back", "tap imageViewBarcode", "back");
			Assert.Equal("CustomerFragmentActivity", app.Device.TopActivity);
			app.Do("menu menuItemLogout");
			// A second login as the same user is no longer the first, so no browser line may
			// appear.
			s = app.Login("mario.rossi", "mario");
			Assert.Contains("Codice cliente: vfc0001", s);
			Assert.DoesNotContain("browser:", s);
		}

		[Fact]
		public void Job07_BalanceTab_BalanceAndCounts_RewardPageWhileFlagClear()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			var s = app.Do("tab 1");
			// The amounts use Italian formatting with a decimal comma and the euro sign after the
			// number.
			Assert.Contains("textPoints: TextView \"Punti: 150\"", s);
			Assert.Contains("textCredit: TextView \"Credito: 12,50 €\"", s);
			Assert.Contains("textDiscount: TextView \"Sconto: 5,00 €\"", s);
			Assert.Contains("#0 tvOperation: TextView \"Sconti (2)\"", s);
			Assert.Contains("#1 tvOperation: TextView \"Abbonamenti (2)\"", s);
			Assert.Contains("#2 tvOperation: TextView \"Ricorrenze (2)\"", s);
			// The reward page opens because the deep-link flag is still clear; Job21 sets the flag
			// and this line must then be absent. The customerID matches cu_id in Tags.
			Assert.Contains("browser: https://app.vendor.example/CustomerFBLogin/LogonForReward?customerID=101", s);
			Assert.DoesNotContain("== alert", s);
		}

		[Fact]
		public void Job08_Rewards_BookWithConfirmation_UpdatesPointsAndCounts()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			// Row 0 of the operations list opens the rewards; the row shows the action button, the
			// name and the cost in points.
			var s = app.Do("tab 1", "item listViewOperations 0");
			Assert.Contains("#0 btAction: Button \"Prenota\" | tvListViewItem: TextView \"Caffè espresso\" | tvRewardPoints: TextView \"Punti: 50\"", s);
			s = app.Do("row lvCustomerList 0 btAction");
			Assert.Contains("== alert: Confermi la prenotazione del premio?", s);
			s = app.Do("press Accetta");
			// Booking the 50-point reward takes the balance from 150 to 100 and the count of
			// rewards from 2 to 1, and it closes the rewards dialog.
			Assert.Contains("textPoints: TextView \"Punti: 100\"", s);
			Assert.Contains("#0 tvOperation: TextView \"Sconti (1)\"", s);
			Assert.DoesNotContain("FragmentRewards", s);
		}

		[Fact]
		public void Job09_Subscriptions_NameAndRemaining()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			var s = app.Do("tab 1", "item listViewOperations 1");
			Assert.Contains("#0 tvSubscriptionName: TextView \"Carnet 10 caffè\" | tvSubscriptionAvailable: TextView \"Residuo: 7\"", s);
			Assert.Contains("#1 tvSubscriptionName: TextView \"Pranzo settimanale\" | tvSubscriptionAvailable: TextView \"Residuo: 3\"", s);
		}

		[Fact]
		public void Job10_RepeatPurchases_NameAndBought()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			var s = app.Do("tab 1", "item listViewOperations 2");
			// In this row layout ListText1 holds the name and comes before ListText0, which holds
			// the count.
			Assert.Contains("#0 ListText1: TextView \"Cappuccino\" | ListText0: TextView \"Acquistati: 8\"", s);
			Assert.Contains("#1 ListText1: TextView \"Spremuta d'arancia\" | ListText0: TextView \"Acquistati: 2\"", s);
		}

		// Closed while its request waits, the dialog leaves nothing for the late answer to fill.
		[Fact]
		public void Job11_Movements_PeriodSpinnerFilters_RowsShowDateTypeAmounts_ClosedBeforeTheAnswer()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			var s = app.Do("tab 1", "item listViewOperations 3");
			Assert.Contains("spPeriodType: Spinner 0 \"Tutti\"", s);
			// The "Tutti" period shows all 8 seeded movements; spinner index 4 then keeps only 2
			// of them.
			Assert.Contains("lvMoviments: ListView (8)", s);
			s = app.Do("select spPeriodType 4");
			Assert.Contains("spPeriodType: Spinner 4 \"Ultimi 7 giorni\"", s);
			Assert.Contains("lvMoviments: ListView (2)", s);
			// The first row is expected to be dated today at midnight, so the expected date is
			// built from DateTime.Today rather than fixed in the test.
			Assert.Contains("#0 tvMovDate: TextView \"" + DateTime.Today.ToString("dd/MM/yy", CultureInfo.InvariantCulture)
				+ " 00:00\" | tvMovName: TextView \"Acquisto\" | tvMovAmountOfPurchase: TextView \"Importo: 4,50 €\" | tvMovPoints: TextView \"Punti: 4\"\n", s);
			app.Do("back");
			app.Device.MaxWaitMs = 2000;
			// Once the server is frozen, reopening the movements sends a request that cannot be
			// answered; the dialog and then the activity are closed while it waits.
			app.PauseServer(true);
			s = app.Do("item listViewOperations 3", "back", "back");
			Assert.DoesNotContain("FragmentCustomerMoviments", s);
			app.PauseServer(false);
			// After the thaw, the late answer arrives; Screen fails the test if handling it on a
			// closed dialog crashed the app.
			app.Device.WaitQuiet();
			app.Screen();
		}

		// The three ClaimingModeType descriptions: Point, Both, PointsWithClaime.
		[Fact]
		public void Job12_Catalogue_RewardsWithPointsAndDownloadedImages()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			var s = app.Do("tab 2");
			// The list has four rows; the three checked cover the three claiming modes, and a
			// points-plus-money price is shown as "+ 1,50 €".
			Assert.Contains("lvCatalogue: ListView (4)", s);
			Assert.Contains("#0 ivImg: ImageView 4x4 | tvListViewItem: TextView \"Caffè espresso\" | tvMovName: TextView \"Punti: 50\"", s);
			Assert.Contains("#1 ivImg: ImageView 4x4 | tvListViewItem: TextView \"Cappuccino e cornetto\" | tvMovName: TextView \"Punti: 120 o 60 + 1,50 €\"", s);
			Assert.Contains("#2 ivImg: ImageView 4x4 | tvListViewItem: TextView \"Aperitivo per due\" | tvMovName: TextView \"Punti: 200 + 5,00 €\"", s);
			// Catalogue images are saved under the device folder's files directory, named by
			// number.
			Assert.True(File.Exists(Path.Combine(app.Folder, "files", "image_4.png")));
		}

		// A new search result is ordered by distance too.
		[Fact]
		public void Job13_Stores_SearchAfterTyping_StoreMap_MapToggle_OrderedByDistance()
		{
			using var app = new App(Mac);
			// The position is set before the stores tab opens, so the first list can already be
			// sorted by distance from a point near Imola.
			var s = app.Do("location 44.3600 11.7000", "tab 3");
			Assert.Contains("tabs: Carta | Saldo | Offerte | Negozi*", s);
			Assert.Contains("lvStores: ListView (5)", s);
			s = app.Do("type etStFind imola");
			Assert.Contains("lvStores: ListView (1)", s);
			Assert.Contains("#0 tvStoresHeader: TextView \"Negozi Uniti Imola\"", s);
			// The map page receives one initialize call with the store's name, latitude, longitude
			// and address.
			const string js = "initialize([[\"Negozi Uniti Imola\",44.353,11.714,\"Via Appia 30 - Imola\"]])";
			s = app.Do("item lvStores 0");
			Assert.Contains("[StoreMapActivity]", s);
			Assert.Contains("js: " + js + "\n", s);
			// The toggle shows the map inline in place of the list: the WebView line carries the
			// same call, and the list disappears.
			s = app.Do("back", "tap tbStoreDisplay");
			Assert.Contains("webViewMap: WebView WebContent/map.html js: " + js, s);
			Assert.Contains("js: " + js + "\n", s);
			Assert.DoesNotContain("lvStores", s);
			s = app.Do("tap tbStoreDisplay", "type etStFind negozi");
			Assert.Contains("lvStores: ListView (5)", s);
			// Positions of the four names in the screen text must be increasing, which holds only
			// if the list is sorted nearest first from the Imola point.
			var order = new[] { "Imola", "San Lazzaro", "Centro", "Casalecchio" }.Select(n => s.IndexOf("Uniti " + n)).ToArray();
			Assert.True(order.SequenceEqual(order.OrderBy(i => i)), "not ordered by distance:\n" + s);
		}

		// Distances: none without a position, "nnn m" under a kilometre, "x,y Km" above; list reordered.
		[Fact]
		public void Job14_LocationUpdates_RecomputeDistances_AndReorderList()
		{
			using var app = new App(Mac);
			var s = app.Do("tab 3");
			Assert.DoesNotContain("tvDistance", s);
			// From central Bologna the Centro store is under a kilometre away and is shown in
			// metres.
			s = app.Do("location 44.4960 11.3430");
			Assert.Contains("\"Negozi Uniti Centro\" | tvStoresDetail: TextView \"Via dell'Indipendenza 12 - Bologna(BO)\" | tvDistance: TextView \"333 m\"", s);
			// The Budrio row ends right after its address, so no distance is shown for that store
			// even when a position is known.
			Assert.Contains("\"Negozi Uniti Budrio\" | tvStoresDetail: TextView \"Via Bissolati 5 - Budrio(BO)\"\n", s);
			Assert.True(s.IndexOf("Uniti Centro") < s.IndexOf("Uniti Imola"));
			s = app.Do("location 44.3600 11.7000");
			// Above a kilometre the distance is shown in Km with one decimal and a comma; the new
			// position moves Imola ahead of Centro.
			Assert.Contains("\"Negozi Uniti Imola\" | tvStoresDetail: TextView \"Via Appia 30 - Imola(BO)\" | tvDistance: TextView \"1,4 Km\"", s);
			Assert.True(s.IndexOf("Uniti Imola") < s.IndexOf("Uniti Centro"));
		}

		// The consents go as bits: Ann 1, Ben 2, Pro 4.
		[Fact]
		public void Job15_CustomerSheet_EditDateAndConsents_SaveSendsThem()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			var s = app.Do("menu menuItemSheet");
			Assert.Contains("etEditCustFirstName: EditText \"Mario\"", s);
			Assert.Contains("btEditCustBornDate: Button \"12/05/1980\"", s);
			Assert.Contains("spEditCustDocumentType: Spinner 1 \"Patente\"", s);
			Assert.Contains("cbEditCustSMSAnn: CheckBox \"SMS per le ricorrenze\" [x]", s);
			// The date is set through the picker dialog: tap the button, type into dpDate, confirm
			// with btDateOk.
			s = app.Do("type etEditCustCity Imola", "tap cbEditCustSMSPro", "tap cbEditCustEMailAnn", "tap cbEditCustEMailBen",
				"tap btEditCustBornDate", "type dpDate 02/03/1990", "tap btDateOk");
			Assert.Contains("btEditCustBornDate: Button \"02/03/1990\"", s);
			s = app.Do("tap btEditCustSave");
			Assert.DoesNotContain("FragmentEditCustomer", s);
			var c = app.ServerCustomer("mario.rossi", "mario");
			Assert.Equal("Imola", (string)c["City"]);
			// The server stores the chosen birth date at midnight.
			Assert.Equal("1990-03-02T00:00:00", (string)c["BornDate"]);
			// 5 = Ann 1 + Pro 4: the Ann box started checked and the tap turned Pro on.
			Assert.Equal(5, (int)c["SMSSendType"]);
			// 2 is Ben alone, so tapping EMailAnn cleared a box that started checked, while
			// tapping EMailBen set its bit.
			Assert.Equal(2, (int)c["EMailSendType"]);
			Assert.True((bool)c["AllowProfiling"]);
		}

		// Mismatch checked on the device, then the server's error, then success; the saved password follows.
		[Fact]
		public void Job16_ChangePassword_Mismatch_ServerError_Success()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario", store: true);
			// The wrong old password is not reported yet: the device rejects the mismatched
			// confirmation first, before any request is sent.
			var s = app.Do("menu menuItemChangePassword", "type txtOldPassword sbagliata", "type txtNewPassword nuova", "type txtConfPassword nuovx", "tap btSave");
			Assert.Contains("== alert: Le password non coincidono", s);
			s = app.Do("press OK", "type txtConfPassword nuova", "tap btSave");
			Assert.Contains("== alert: La password attuale non è corretta", s);
			s = app.Do("press OK", "type txtOldPassword mario", "tap btSave");
			Assert.Contains("== alert: Password modificata", s);
			Assert.DoesNotContain("FragmentChangePassword", s);
			s = app.Do("press OK", "menu menuItemLogout");
			// After logout the form shows the new password, which proves the stored password was
			// replaced too.
			Assert.Contains("editTextPassword: EditText \"nuova\"", s);
			// A separate login with the new password proves the server made the change.
			Assert.Equal("Mario", (string)app.ServerCustomer("mario.rossi", "nuova")["FirstName"]);
		}

		// The stored password is encrypted in the preferences file and read back at the next start.
		[Fact]
		public void Job17_Logout_FilledFormWithoutAutoLogin_PasswordEncryptedAtRest()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario", store: true);
			var s = app.Do("menu menuItemLogout");
			Assert.Equal("LoginActivity", app.Device.TopActivity);
			Assert.Contains("editTextUsername: EditText \"mario.rossi\"", s);
			Assert.Contains("editTextPassword: EditText \"mario\"", s);
			// The checkbox is cleared after logout even though the password is kept, so a restart
			// must not log in automatically.
			Assert.Contains("checkBoxStorePassword: CheckBox \"Memorizza password\" [ ]", s);
			var prefs = app.Prefs;
			Assert.Contains("<string name=\"username0\">mario.rossi</string>", prefs);
			// The stored value must be base64 of at least 24 characters, and the plain password
			// must not appear anywhere in the file.
			Assert.Matches("<string name=\"password0\">[A-Za-z0-9+/=]{24,}</string>", prefs);
			Assert.DoesNotContain(">mario<", prefs);
			app.Restart();
			s = app.Screen();
			Assert.Equal("LoginActivity", app.Device.TopActivity);
			Assert.Contains("editTextPassword: EditText \"mario\"", s);
		}

		[Fact]
		public void Job18_ExpiredSession_ReLoginDialog_ThenLoginScreen()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			app.RestartServer();
			// The token is still held but the restarted server no longer knows it, so the
			// catalogue request ends in the session-expired alert rather than a silent re-login.
			var s = app.Do("tab 2");
			Assert.Contains("== alert: La sessione è scaduta: effettua di nuovo l’accesso", s);
			// Confirming goes back to the form, with the username kept.
			s = app.Do("press OK");
			Assert.Equal("LoginActivity", app.Device.TopActivity);
			Assert.Contains("editTextUsername: EditText \"mario.rossi\"", s);
		}

		// A second message in the background replaces the untapped notification, extras included.
		[Fact]
		public void Job19_PushMessage_DialogInForeground_NotificationInBackground()
		{
			using var app = new App();
			// With the app in the foreground, a push opens its own activity showing the title and
			// body as an alert.
			var s = app.Do("push title=Ciao body=Benvenuto");
			Assert.Contains("[ShowNotificationActivity]", s);
			Assert.Contains("== alert \"Ciao\": Benvenuto", s);
			// After "home" both pushes arrive in the background; only the last one's notification
			// is left, and no alert is shown.
			s = app.Do("press OK", "home", "push title=Vecchio body=Prima", "push title=Promo body=Sconto");
			Assert.Contains("notification: Promo / Sconto", s);
			Assert.DoesNotContain("== alert", s);
			s = app.Do("notification");
			Assert.Contains("== alert \"Promo\": Sconto", s);
		}

		[Fact]
		public void Job20_PushToken_SavedAndRegisteredWithTags_CustomerScreenRegistersAtStart()
		{
			using var app = new App();
			var s = app.Login("mario.rossi", "mario", store: true);
			// The registration happens at login even before any token exists.
			Assert.Contains("hub: VirtualFidelityCard (no token) " + Tags, s);
			s = app.Do("token tok-1");
			Assert.Contains("hub: VirtualFidelityCard tok-1 " + Tags, s);
			Assert.Contains("<string name=\"pushregistrationtoken\">tok-1</string>", app.Prefs);
			app.Restart();
			// The restart logs in automatically thanks to store: true, and the customer screen
			// registers again with the token saved in the preferences.
			Assert.Contains("hub: VirtualFidelityCard tok-1 " + Tags, app.Device.Records);
		}

		[Fact]
		public void Job21_DeepLink_SetsFlag_RewardPageNotOffered()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			// Opening the reward link keeps the customer screen on top and sets the flag that
			// stops the balance tab from offering the reward page.
			app.Do("open fidapp://reward?customerID=101");
			Assert.Equal("CustomerFragmentActivity", app.Device.TopActivity);
			var s = app.Do("tab 1");
			Assert.Contains("#0 tvOperation: TextView \"Sconti (2)\"", s);
			Assert.DoesNotContain("LogonForReward", s);
		}
	}
}
