// The rules the jobs rest on that no job's own path shows: login branches, the update prompt, required names.
using Xunit;

namespace VirtualFidelityCard.Tests
{
	/// <summary>
	/// Each test starts its own App with a fresh server and folder, so failed logins or edits
	/// cannot affect another test.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void Login_WrongPassword_ShowsServerMessageOnForm()
		{
			using var app = new App();
			var s = app.Login("mario.rossi", "sbagliata");
			// The alert text comes from the server's answer, and the form stays open.
			Assert.Contains("== alert: Nome utente o password non validi", s);
			Assert.Equal("LoginActivity", app.Device.TopActivity);
		}

		[Fact]
		public void Login_UserAtSeveralBusinesses_AsksBAID_RefusesBlankAndTooLong_ThenLogsIn()
		{
			const string msg = "== alert: Il nome utente è registrato presso più attività: inserisci il codice dell’attività";
			using var app = new App();
			// A username registered at several businesses makes the form show the empty
			// business-code field along with the alert.
			var s = app.Login("anna.bianchi", "anna");
			Assert.Contains("editTextBAID: EditText \"\"", s);
			Assert.Contains(msg, s);
			// A blank business code is refused with the same alert, and so is one 11 digits long.
			s = app.Do("press OK", "tap buttonLogin");
			Assert.Contains(msg, s);
			s = app.Do("press OK", "type editTextBAID 99999999999", "tap buttonLogin");
			Assert.Contains(msg, s);
			Assert.Equal("LoginActivity", app.Device.TopActivity);
			// A valid code logs in to the account that user has at business 2.
			s = app.Do("press OK", "type editTextBAID 2", "tap buttonLogin");
			Assert.Contains("Codice cliente: vfc2001", s);
		}

		// A push token that can't reach the hub is still kept.
		[Fact]
		public void Login_WithoutNetwork_SaysConnectionUnavailable_NewTokenKept()
		{
			// With network off, login fails before any request reaches the server.
			using var app = new App(network: false);
			var s = app.Login("mario.rossi", "mario");
			Assert.Contains("== alert: Connessione a internet non disponibile", s);
			Assert.Equal("LoginActivity", app.Device.TopActivity);
			app.Do("press OK", "token tok-1");
			Assert.Contains("<string name=\"pushregistrationtoken\">tok-1</string>", app.Prefs);
		}

		// versionCode 1 in the manifest; PointsToString keeps at most two decimals.
		[Fact]
		public void Balance_NewerVersionPrompts_PointsWithDecimals()
		{
			// The seed raises the current version above the app's and gives the customer a
			// fractional balance.
			using var app = new App(seed: j => { j["CurrentVFCVersionCode"] = 2; j["Customers"][0]["Customer"]["Points"] = 1234.567; });
			app.Login("mario.rossi", "mario");
			var s = app.Do("tab 1");
			// 1234.567 is shown with a dot for thousands and rounded to 1.234,57.
			Assert.Contains("textPoints: TextView \"Punti: 1.234,57\"", s);
			Assert.Contains("== alert: E' disponibile una nuova versione di quest'app. Consultare la pagina per il download?", s);
			s = app.Do("press Sì");
			Assert.Contains("browser: https://www.vendor.example/it/software/Download_VFC", s);
		}

		[Fact]
		public void EditCustomer_FirstAndLastNameRequired_NothingSent()
		{
			using var app = new App();
			app.Login("mario.rossi", "mario");
			// "type" with no text empties the field.
			var s = app.Do("menu menuItemSheet", "type etEditCustFirstName", "tap btEditCustSave");
			Assert.Contains("== alert: Il nome del cliente è obbligatorio!", s);
			s = app.Do("press OK", "type etEditCustFirstName Luigi", "type etEditCustLastName", "tap btEditCustSave");
			Assert.Contains("== alert: Il cognome del cliente è obbligatorio!", s);
			Assert.Contains("== dialog FragmentEditCustomer", s);
			// The dialog stays open and the server still has the old first name, so nothing was
			// saved.
			Assert.Equal("Mario", (string)app.ServerCustomer("mario.rossi", "mario")["FirstName"]);
		}
	}
}
