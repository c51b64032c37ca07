/*
 * Shows a form dialog for editing the logged-in customer held in
 * VFCApp.FCData.CustomerLoginResult.Customer. OnCreateView inflates the layout, FindViews binds
 * every widget and wires the date pickers, spinner and save button, and UpdateFields then copies
 * the customer's values into the widgets. On save, GetFields validates the names and writes every
 * widget back into the same shared Customer object. VFCApp.Jobs.DoUpdateCustomer then sends it,
 * and the dialog closes from its callback. The two date pickers write their dates into the
 * Customer as soon as they are confirmed, not at save time.
 */
using System;

using Android.Views;
using Android.OS;
using Android.Widget;
using FidelityCardMobileLibrary.DataProvider;

namespace VirtualFidelityCard {
    public class FragmentEditCustomer : MyDialogFragment {
        
        /// <summary>
        /// Widget fields are assigned only in FindViews and stay null until OnCreateView has run.
        /// </summary>
        EditText etFirstName;
        EditText etLastName;
        EditText etAddress;
        EditText etZIP;
        EditText etCity;
        EditText etProvince;
        EditText etCountry;
        EditText etEMail;
        EditText etMobilePhoneNumber;
        EditText etPhoneNumber;
        EditText etDocumentNumber;
        EditText etDocumentIssuedBy;
        EditText etCF;

        /// <summary>
        /// The item position stands for DocumentTypeID, as set in UpdateFields and read back in
        /// GetFields.
        /// </summary>
        Spinner spDocument;

        ToggleButton tbMale;
        
        Button btBornDate;
        Button btDocumentIssuedOnDate;
        
        /// <summary>
        /// The SMS and email boxes map to bits of SMSSendType and EMailSendType: Ann is 1, Ben is 2
        /// and Pro is 4.
        /// </summary>
        CheckBox cbSMSAnn;
        CheckBox cbSMSPro;
        CheckBox cbSMSBen;
        CheckBox cbEMailAnn;
        CheckBox cbEMailPro;
        CheckBox cbEMailBen;
        CheckBox cbConsensoProf;

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Must run before UpdateFields, which uses every field assigned here; it also registers
        /// all the click and focus handlers.
        /// </summary>
        private void FindViews(ViewGroup view) {
            #region Anagrafica
            
            etFirstName = view.FindViewById<EditText>(Resource.Id.etEditCustFirstName);
            etLastName = view.FindViewById<EditText>(Resource.Id.etEditCustLastName);
            etAddress = view.FindViewById<EditText>(Resource.Id.etEditCustAddress);
            etZIP = view.FindViewById<EditText>(Resource.Id.etEditCustZipCode);
            etCity = view.FindViewById<EditText>(Resource.Id.etEditCustCity);
            etProvince = view.FindViewById<EditText>(Resource.Id.etEditProvince);
            etCountry = view.FindViewById<EditText>(Resource.Id.etEditCountry);

            tbMale = view.FindViewById<ToggleButton>(Resource.Id.tbEditCustSex);

            btBornDate = view.FindViewById<Button>(Resource.Id.btEditCustBornDate);

            // The picker opens on the stored BornDate. Its OK callback reads the chosen date from
            // the fragment passed as sender, stores it on the Customer at once and shows it as
            // day/month/year. The new date therefore stays in memory even if the dialog is closed
            // without saving.
            btBornDate.Click += delegate (object sender, EventArgs args) {
                var tranz = Activity.SupportFragmentManager.BeginTransaction();
                DatePickerDialog.DatePickerDialogFragment frag = new DatePickerDialog.DatePickerDialogFragment(
                    Activity, VFCApp.FCData.CustomerLoginResult.Customer.BornDate,
                    delegate (object send, Android.Content.DialogClickEventArgs e) {
                        var date = (send as DatePickerDialog.DatePickerDialogFragment).Date;
                        VFCApp.FCData.CustomerLoginResult.Customer.BornDate = date;
                        btBornDate.Text = VFCApp.FCData.CustomerLoginResult.Customer.BornDate.Value.ToString("dd/MM/yyyy");
                    }
                );
                frag.Show(tranz, "date_picker");
            };

            #endregion

            #region Contatti

            etEMail = view.FindViewById<EditText>(Resource.Id.etEditCustEmail);
            etMobilePhoneNumber = view.FindViewById<EditText>(Resource.Id.etEditCustMobilePhoneNumber);
            etPhoneNumber = view.FindViewById<EditText>(Resource.Id.etEditCustPhoneNumber);

            #endregion

            #region Documento

            etDocumentNumber = view.FindViewById<EditText>(Resource.Id.etEditCustDocumentNumber);
            etDocumentIssuedBy = view.FindViewById<EditText>(Resource.Id.etEditCustDocumentIssuedBy);
            etCF = view.FindViewById<EditText>(Resource.Id.etEditCustTaxCode);

            spDocument = view.FindViewById<Spinner>(Resource.Id.spEditCustDocumentType);
            // Making the spinner focusable lets it take focus while moving between fields. When it
            // gains focus it opens its own dropdown, so focus reaching it acts like a tap.
            spDocument.Focusable = true;
            spDocument.FocusableInTouchMode = true;
            spDocument.FocusChange += delegate (object sender, View.FocusChangeEventArgs e) {
                if (e.HasFocus) {
                    spDocument.PerformClick();
                }
            };

            btDocumentIssuedOnDate = view.FindViewById<Button>(Resource.Id.btEditCustDocumentIssuedOnDate);

            // Same flow as the birth date picker, but for DocumentIssuedDate; this dialog is shown
            // without a tag.
            btDocumentIssuedOnDate.Click += delegate (object sender, EventArgs args) {
                var tranz = Activity.SupportFragmentManager.BeginTransaction();
                DatePickerDialog.DatePickerDialogFragment frag = new DatePickerDialog.DatePickerDialogFragment(
                    Activity, VFCApp.FCData.CustomerLoginResult.Customer.DocumentIssuedDate,
                    delegate (object send, Android.Content.DialogClickEventArgs e) {
                        var date = (send as DatePickerDialog.DatePickerDialogFragment).Date;
                        VFCApp.FCData.CustomerLoginResult.Customer.DocumentIssuedDate = date;
                        btDocumentIssuedOnDate.Text = VFCApp.FCData.CustomerLoginResult.Customer.DocumentIssuedDate.Value.ToString("dd/MM/yyyy");
                    }
                );
                frag.Show(tranz, null);
            };

            #endregion

            #region Consensi

            cbSMSAnn = view.FindViewById<CheckBox>(Resource.Id.cbEditCustSMSAnn);
            cbSMSPro = view.FindViewById<CheckBox>(Resource.Id.cbEditCustSMSPro);
            cbSMSBen = view.FindViewById<CheckBox>(Resource.Id.cbEditCustSMSBen);

            #endregion

            cbEMailAnn = view.FindViewById<CheckBox>(Resource.Id.cbEditCustEMailAnn);
            cbEMailPro = view.FindViewById<CheckBox>(Resource.Id.cbEditCustEMailPro);
            cbEMailBen = view.FindViewById<CheckBox>(Resource.Id.cbEditCustEMailBen);

            cbConsensoProf = view.FindViewById<CheckBox>(Resource.Id.cbEditCustConsensoPolicyPrivacy);

            Button btSalvaModifiche = view.FindViewById<Button>(Resource.Id.btEditCustSave);
            // Nothing is sent when GetFields reports a missing name. The completion callback does
            // not look at its result and dismisses the dialog whenever it runs.
            btSalvaModifiche.Click += (object c, EventArgs e) => {

                if (GetFields()) {
                    VFCApp.Jobs.DoUpdateCustomer(VFCApp.FCData.CustomerLoginResult.Customer, (result) => {
                        Dismiss();
                    });

                }
            };
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState) {
            ViewGroup view = (ViewGroup)inflater.Inflate(Resource.Layout.customer_edit, container, false);

            // Order matters: widgets must be bound before UpdateFields fills them.
            FindViews(view);
            UpdateFields();

            return view;
        }
     
        /// <summary>
        /// Copies the shared Customer into the widgets; a date with no value shows a placeholder
        /// label instead of a formatted date.
        /// </summary>
        private void UpdateFields() {
            
            etFirstName.Text = VFCApp.FCData.CustomerLoginResult.Customer.FirstName;
            etLastName.Text = VFCApp.FCData.CustomerLoginResult.Customer.LastName;
            etAddress.Text = VFCApp.FCData.CustomerLoginResult.Customer.Address;
            etZIP.Text = VFCApp.FCData.CustomerLoginResult.Customer.ZipCode;
            etCity.Text = VFCApp.FCData.CustomerLoginResult.Customer.City;
            etProvince.Text = VFCApp.FCData.CustomerLoginResult.Customer.Province;
            etCountry.Text = VFCApp.FCData.CustomerLoginResult.Customer.Country;
            tbMale.Checked = VFCApp.FCData.CustomerLoginResult.Customer.Male;
            btBornDate.Text = VFCApp.FCData.CustomerLoginResult.Customer.BornDate.HasValue ? VFCApp.FCData.CustomerLoginResult.Customer.BornDate.Value.ToString("dd/MM/yyyy") : "Data di nascita";
            etEMail.Text = VFCApp.FCData.CustomerLoginResult.Customer.EMail;
            etMobilePhoneNumber.Text = VFCApp.FCData.CustomerLoginResult.Customer.MobilePhone;
            etPhoneNumber.Text = VFCApp.FCData.CustomerLoginResult.Customer.Telephone;
            etDocumentNumber.Text = VFCApp.FCData.CustomerLoginResult.Customer.DocumentNumber;
            etDocumentIssuedBy.Text = VFCApp.FCData.CustomerLoginResult.Customer.DocumentIssuedBy;
            etCF.Text = VFCApp.FCData.CustomerLoginResult.Customer.TaxCode;

            // DocumentTypeID is used directly as the spinner position, so the IDs must line up
            // with the order of the spinner's entries.
            spDocument.SetSelection(VFCApp.FCData.CustomerLoginResult.Customer.DocumentTypeID);

            btDocumentIssuedOnDate.Text = VFCApp.FCData.CustomerLoginResult.Customer.DocumentIssuedDate.HasValue ? VFCApp.FCData.CustomerLoginResult.Customer.DocumentIssuedDate.Value.ToString("dd/MM/yyyy") : "Data di rilascio";

            // Each box is checked when its bit is set. For example, SMSSendType 5 (1 + 4) checks
            // Ann and Pro and leaves Ben clear.
            cbSMSAnn.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType & 1) != 0;
            cbSMSBen.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType & 2) != 0;
            cbSMSPro.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType & 4) != 0;

            cbEMailAnn.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType & 1) != 0;
            cbEMailBen.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType & 2) != 0;
            cbEMailPro.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType & 4) != 0;

            cbConsensoProf.Checked = VFCApp.FCData.CustomerLoginResult.Customer.AllowProfiling;
        }

        /// <summary>
        /// Copies the widgets into the shared Customer. If the first or last name is empty after
        /// trimming, it focuses that field, shows a message and returns false. Values are written
        /// as they are read, so when the last name check fails the trimmed first name is already
        /// stored on the Customer.
        /// </summary>
        private bool GetFields() {
            VFCApp.FCData.CustomerLoginResult.Customer.FirstName = etFirstName.Text.Trim();
            if (VFCApp.FCData.CustomerLoginResult.Customer.FirstName.Length == 0) {
                etFirstName.RequestFocus();
                VFCApp.UI.ShowMessage("Il nome del cliente è obbligatorio!");
                return false;
            } 
            VFCApp.FCData.CustomerLoginResult.Customer.LastName = etLastName.Text.Trim();
            if (VFCApp.FCData.CustomerLoginResult.Customer.LastName.Length == 0) {
                etLastName.RequestFocus();
                VFCApp.UI.ShowMessage("Il cognome del cliente è obbligatorio!");
                return false;
            }
            
            VFCApp.FCData.CustomerLoginResult.Customer.Address = etAddress.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.ZipCode = etZIP.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.City = etCity.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.Province = etProvince.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.Country = etCountry.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.Male = tbMale.Checked;
            VFCApp.FCData.CustomerLoginResult.Customer.EMail = etEMail.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.MobilePhone = etMobilePhoneNumber.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.Telephone = etPhoneNumber.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.DocumentNumber = etDocumentNumber.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.DocumentIssuedBy = etDocumentIssuedBy.Text.Trim();
            VFCApp.FCData.CustomerLoginResult.Customer.TaxCode = etCF.Text.Trim();

            // The selected position becomes DocumentTypeID, the reverse of SetSelection in
            // UpdateFields.
            VFCApp.FCData.CustomerLoginResult.Customer.DocumentTypeID = spDocument.SelectedItemPosition;

            // Each mask is rebuilt from zero before bits are added, so a cleared box drops its
            // bit; with Ann and Pro checked the result is 0 + 1 + 4 = 5.
            VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType = 0;
            if (cbSMSAnn.Checked) VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType += 1;
            if (cbSMSBen.Checked) VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType += 2;
            if (cbSMSPro.Checked) VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType += 4;

            VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType = 0;
            if (cbEMailAnn.Checked) VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType += 1;
            if (cbEMailBen.Checked) VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType += 2;
            if (cbEMailPro.Checked) VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType += 4;

            // The boxes are set again from the masks just built, so each box shows exactly the bit
            // stored for it.
            cbSMSAnn.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType & 1) != 0;
            cbSMSBen.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType & 2) != 0;
            cbSMSPro.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.SMSSendType & 4) != 0;

            cbEMailAnn.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType & 1) != 0;
            cbEMailBen.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType & 2) != 0;
            cbEMailPro.Checked = (VFCApp.FCData.CustomerLoginResult.Customer.EMailSendType & 4) != 0;

            // Dates are not read here because the picker callbacks already stored them on the
            // Customer.
            VFCApp.FCData.CustomerLoginResult.Customer.AllowProfiling = cbConsensoProf.Checked;
  
            return true;
        }
    }
}
