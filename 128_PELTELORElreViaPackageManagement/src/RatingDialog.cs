/*
 * Lets the user rate a package on two six-option scales, write a title and detail text, and post
 * the review with store account credentials as a URL-encoded form to a fixed URL. Only the second
 * constructor sets the SKU and the language; with the first, the SKU is sent empty and the English
 * storeview is used. On Send, CheckFields blocks the post until every field and both scales are
 * filled, and the prefix of the server reply then picks an error or an information message. A
 * successful post and the never button both set the reminder date to DateTime.MaxValue, the later
 * button sets it 14 days ahead, and each closes the form by disposing it.
 */
using PELTELOR.ElreVia.PackageManagementUI.Properties;
using PELTELOR.ElreVia.Core;
using System;
using System.Net;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagementUI
{
    public partial class RatingDialog : Form
    {
        /// <summary>
        /// Appended to the form body as is, without escaping, right after the password field; the
        /// German variant is used when _language is "de", otherwise the English one.
        /// </summary>
        private const string STOREVIEW_POST_PARAMETER_DE = "&storeview=integrated_de&additional_storeviews=default (de)";
        private const string STOREVIEW_POST_PARAMETER_EN = "&storeview=integrated_en&additional_storeviews=en";
        private const string RATING_POST_URL = "https://store.example/apps/review_product/post/";
        private const string USER_AGENT_HEADER = "user-agent";
        private const string USER_AGENT = "ELREVIA";

        /// <summary>
        /// Stays null when the parameterless constructor is used; EncodeFormValue passes null
        /// through and the string concatenation then sends an empty sku value.
        /// </summary>
        private string _skuNumber = null;
        private string _language;

        public RatingDialog()
        {
            InitializeComponent();
            // Both picture boxes share this one bitmap instance; its white pixels are made
            // transparent before it is assigned.
            System.Drawing.Bitmap ratingStarPic = Properties.Resources.RatingStars;
            ratingStarPic.MakeTransparent(System.Drawing.Color.White);
            pictureBox1.Image = ratingStarPic;
            pictureBox2.Image = ratingStarPic;
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has created the controls
        /// before their text and visibility are set here.
        /// </summary>
        public RatingDialog(string packageName, string skuNumber, bool showReminderButtons)
            : this()
        {
            _packageLabel.Text = packageName;
            _skuNumber = skuNumber;

            System.Globalization.CultureInfo ci = ComponentManager.Singleton.EffectiveCulture;

            // Any culture whose two-letter code is not "de" falls back to "en", e.g. "fr" gives
            // "en".
            if (ci.TwoLetterISOLanguageName == "de")
            {
                _language = "de";
            }
            else
            {
                _language = "en";
            }
            
            // Saved store credentials only prefill the fields; the user can still overwrite them
            // before sending.
            if (OptionHelper.HasAccountOptions())
            {
                _emailTextbox.Text = OptionHelper.StoreLoginname;
                _passwordTextbox.Text = OptionHelper.StorePassword;
            }
            // When false, only Send and Cancel remain, so the reminder date changes only through a
            // successful post.
            _remindNeverButton.Visible = showReminderButtons;
            _remindLaterButton.Visible = showReminderButtons;
        }

        /// <summary>
        /// Checks in a fixed order and reports only the first missing item before returning false;
        /// e.g. with both email and title empty, only the email error is shown.
        /// </summary>
        private bool CheckFields()
        {
            if (string.IsNullOrEmpty(_emailTextbox.Text))
            {
                SystemInstances.Engine.MessageService.Error(Resources.RatingErrorEmailMissing);               
                return false; 
            }
            if (string.IsNullOrEmpty(_passwordTextbox.Text))
            {
                SystemInstances.Engine.MessageService.Error(Resources.RatingErrorPasswordMissing);
                return false;
            }
            if (string.IsNullOrEmpty(_nameTextBox.Text))
            {
                SystemInstances.Engine.MessageService.Error(Resources.RatingErrorNameMissing);
                return false;
            }
            if (string.IsNullOrEmpty(_titleTextbox.Text))
            {
                SystemInstances.Engine.MessageService.Error(Resources.RatingErrorTitleMissing);
                return false;
            }
            if (string.IsNullOrEmpty(_detailTextbox.Text))
            {
                SystemInstances.Engine.MessageService.Error(Resources.RatinErrorDetailMissing);
                return false;
            }
            // Any one of the six buttons counts, button 0 included.
            if (!_qualityRadioButton0.Checked  &&
                !_qualityRadioButton1.Checked &&
                !_qualityRadioButton2.Checked &&
                !_qualityRadioButton3.Checked &&
                !_qualityRadioButton4.Checked &&
                !_qualityRadioButton5.Checked )
            {
                SystemInstances.Engine.MessageService.Error(Resources.RatingErrorQualityRatingMissing);
                return false;
            }

            if (!_functionalityRadioButton0.Checked &&
                !_functionalityRadioButton1.Checked &&
                !_functionalityRadioButton2.Checked &&
                !_functionalityRadioButton3.Checked &&
                !_functionalityRadioButton4.Checked &&
                !_functionalityRadioButton5.Checked)
            {
                SystemInstances.Engine.MessageService.Error(Resources.RatingErrorFunctionalRatingMissing);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null or empty input is returned unchanged; otherwise reserved characters are
        /// percent-escaped, so "a b&amp;c" becomes "a%20b%26c" and cannot split the body into extra
        /// fields.
        /// </summary>
        private static string EncodeFormValue(string value)
        {
            return string.IsNullOrEmpty(value) ? value : Uri.EscapeDataString(value);
        }

        private void _sendButton_Click(object sender, EventArgs e)
        {
            if (CheckFields())
            {
                try
                {
                    // A new WebClient is created per click and disposed by the using block, also
                    // when the post throws.
                    using (System.Net.WebClient client = new System.Net.WebClient())
                    {
                        client.Headers.Add(USER_AGENT_HEADER, USER_AGENT); 
                        client.Headers.Add("Content-Type: application/x-www-form-urlencoded\r\n");

                        string storeview = STOREVIEW_POST_PARAMETER_EN;
                        if (_language == "de")
                        {
                            storeview = STOREVIEW_POST_PARAMETER_DE;
                        }

                        // Starts at 1 and is overwritten by the first checked button from 1 to 5;
                        // when button 0 is the checked one no branch matches, so 1 is sent.
                        int functionalitynumber = 1;
                        if (_functionalityRadioButton1.Checked)
                        {
                            functionalitynumber = 1;
                        }
                        else if (_functionalityRadioButton2.Checked)
                        {
                            functionalitynumber = 2;
                        }
                        else if (_functionalityRadioButton3.Checked)
                        {
                            functionalitynumber = 3;
                        }
                        else if (_functionalityRadioButton4.Checked)
                        {
                            functionalitynumber = 4;
                        }
                        else if (_functionalityRadioButton5.Checked)
                        {
                            functionalitynumber = 5;
                        }

                        // Same mapping as for functionality: button 0 or button 1 both give 1,
                        // button 5 gives 5.
                        int qualitynumber = 1;
                        if (_qualityRadioButton1.Checked)
                        {
                            qualitynumber = 1;
                        }
                        else if (_qualityRadioButton2.Checked)
                        {
                            qualitynumber = 2;
                        }
                        else if (_qualityRadioButton3.Checked)
                        {
                            qualitynumber = 3;
                        }
                        else if (_qualityRadioButton4.Checked)
                        {
                            qualitynumber = 4;
                        }
                        else if (_qualityRadioButton5.Checked)
                        {
                            qualitynumber = 5;
                        }
                        
                        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

                        // Field order is credentials, storeview, sku, user text, then the ratings;
                        // functionality is sent as ratings[6] and quality as ratings[5], both as
                        // plain integers.
                        string postData = "&email=" + EncodeFormValue(_emailTextbox.Text) + 
                                          "&password=" + EncodeFormValue(_passwordTextbox.Text) +
                                          storeview +
                                          "&sku=" + EncodeFormValue(_skuNumber) +
                                          "&nickname=" + EncodeFormValue(_nameTextBox.Text) +
                                          "&title=" + EncodeFormValue(_titleTextbox.Text) +
                                          "&detail=" + EncodeFormValue(_detailTextbox.Text) +
                                          "&ratings[6]=" + functionalitynumber +
                                          "&ratings[5]=" + qualitynumber; 
                        
                        byte[] data = encoding.GetBytes(postData);
                        // Blocks the UI thread until the server answers; transport and HTTP errors
                        // are thrown and end up in the catch below.
                        byte[] response = client.UploadData(RATING_POST_URL, "POST", data);
                        string strResponse = encoding.GetString(response, 0, response.Length);
                        // Replace removes every occurrence of the prefix, not only the leading
                        // one. A reply with neither prefix shows nothing and leaves the dialog
                        // open.
                        if (strResponse.StartsWith("Fehler:"))
                        {
                            strResponse = strResponse.Replace("Fehler:", string.Empty);
                            SystemInstances.Engine.MessageService.Error(strResponse);
                        }
                        else if (strResponse.StartsWith("Erfolg:"))
                        {
                            strResponse = strResponse.Replace("Erfolg:", string.Empty);
                            SystemInstances.Engine.MessageService.Information(strResponse);
                            // A successful rating turns reminders off with the same value the
                            // never button uses, then Dispose closes the form.
                            OptionHelper.ReminderDate = DateTime.MaxValue;
                            Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is shown and the dialog stays open, so the user
                    // can correct input and send again.
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
            
        }

        private void _rememberLaterButton_Click(object sender, EventArgs e)
        {
            // The 14 days are added to today, not to the stored reminder date.
            OptionHelper.ReminderDate = DateTime.Now.AddDays(14);
            Dispose();
        }

        private void _remeberNeverButton_Click(object sender, EventArgs e)
        {
            // Stores the same value a successful post stores, then closes the form.
            OptionHelper.ReminderDate = DateTime.MaxValue;
            Dispose();
        }

    }
}
