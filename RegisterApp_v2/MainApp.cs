using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Web;

namespace RegisterApp_v2
{
    /// <summary>
    /// Runs the registration on a BackgroundWorker and drives the main window's progress bar.
    /// mExitCode is 1 until a run ends, 2 after a failed run and 0 after a successful one. CloseApp
    /// passes it to Shutdown.
    /// </summary>
    class MainApp
    {
        #region Constants
        // Common Settings
        private readonly string RESPONSE_TAG = @"response";
        private readonly string STATUS_OKAY = "OK";
        private readonly string SUPPORT_EMAIL = "support@vendor.example";

        // URLS and Commands
        private readonly string ACTIVE_URL = "https://www.vendor.example/version.aspx";

        // Fixed Strings
        private readonly string REG_CMD_EXE   = @"FC_License.exe";
        private readonly string MONKEY_DIR    = @"WelviNia";
        private readonly string LICENSE_DIR   = @"Licenses";
        private readonly string PURCHASE_ID_TAG = "notification";
        private readonly string NAME_TAG      = "name";
        private readonly string COMPANY_TAG   = "company";
        #endregion

        #region Members
        private string mMacAddresses;
        private string mPaymentID;
        private string mRegName;
        private string mRegCompany;

        // Threading
        MainWindow mWindow;
        private BackgroundWorker mRegWorker;
        private int mProgress;
        private int mExitCode;
        #endregion

        #region Properties
        // Set by MainWindow from the command-line arguments. BundleVersion stays null without a
        // bundle.
        internal string PlatformId { get; set; }
        internal string PlatformVersion { get; set; }
        internal string SoftwareId { get; set; }
        internal string SoftwareVersion { get; set; }
        internal string BundleId { get; set; }
        internal string BundleVersion { get; set; }
        internal string AltPlatformId { get; set; }
        internal string AltSoftwareId { get; set; }

        // Read from the licence by the last run; MainWindow shows them after a successful one.
        internal string RegName
        {
            get { return mRegName; }
        }

        internal string RegCompany
        {
            get { return mRegCompany; }
        }
        #endregion

        #region Initialisation
        internal void Initialise(MainWindow pWindow)
        {
            mWindow = pWindow;
            mProgress = 0;
            // 1 stays the exit code if the app is closed before any run finishes.
            mExitCode = 1;

            mRegWorker = new BackgroundWorker();
            // ReportProgress throws unless this is true, and incProgress calls it throughout the
            // run.
            mRegWorker.WorkerReportsProgress = true;
            mRegWorker.DoWork += new DoWorkEventHandler(mRegWorker_DoWork);
            mRegWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(mRegWorker_RunWorkerCompleted);
            mRegWorker.ProgressChanged += new ProgressChangedEventHandler(mRegWorker_ProgressChanged);
        }
        #endregion


        #region Internal Functions
        /// <summary>
        /// Called from the worker thread. Steps only add up; the bar shows a sum over 100 as full.
        /// </summary>
        private void incProgress(int pInc)
        {
            mProgress += pInc;
            mRegWorker.ReportProgress(mProgress);
        }
        #endregion

        #region Thread Event Handlers
        void mRegWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The worker was started from the UI thread, so this runs there and may touch the
            // window.
            mWindow.setProgress(e.ProgressPercentage);
        }

        void mRegWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mWindow.hideProgressBar();
            mProgress = 0;
            mWindow.setProgress(mProgress);

            // Any exception thrown inside doRegistration arrives here as e.Error. Its message is
            // shown with the support address.
            if (e.Error != null)
            {
                mExitCode = 2;
                MessageBox.Show(e.Error.Message + "\n\nPlease contact " + SUPPORT_EMAIL);
            }
            else
            {
                mExitCode = 0;
                mWindow.displayRegDetails();
            }
        }

        void mRegWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            doRegistration(e);
        }
        #endregion

        #region Internal Registration Functions
        internal void register()
        {
            // RunWorkerAsync throws while a run is active, so repeated clicks are ignored instead.
            if (mRegWorker.IsBusy == true)
            {
                return;
            }
            // Resets progress and exit code so each run starts fresh.
            mProgress = 0;
            mExitCode = 1;
            mWindow.setProgress(mProgress);
            mRegWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. Steps run in order: read purchase ID, name and company,
        /// collect MACs, post to the server, check the reply. Any exception ends the run as a
        /// failure.
        /// </summary>
        internal void doRegistration(DoWorkEventArgs pEventArgs)
        {
            incProgress(1);

            /*************************************************/
            /* Search for paymentID, name and company of (current user) in <license folder> */
            /*************************************************/
            mPaymentID = null;
            mRegName = null;
            mRegCompany = null;

            // The user folder is WelviNia itself; the global one is WelviNia\Licenses.
            string userLicenseDir = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), MONKEY_DIR);
            string globalLicenseDir = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MONKEY_DIR, LICENSE_DIR);

            //Check global licence folder first, then user one
            readLicenses(globalLicenseDir);

            // Consulted only when the global folder gave no ID.
            if (mPaymentID == null)
            {
                readLicenses(userLicenseDir);
            }

            if (mPaymentID == null)
            {
                // "0" is sent when no license held an ID; the run still goes on to the server.
                mPaymentID = "0";
            }

            /*************************************************/
            /* Get Mac Address of this machine               */
            /*************************************************/
            try
            {
                mMacAddresses = GetMacAddresses();
            }
            catch (Exception e)
            {
                throw new System.Exception("Failed to retrieve mac address of local machine!\n" + e.Message);
            }

            incProgress(10);


            /*************************************************/
            /* Send activation information to webserver      */
            /*************************************************/
            HttpStatusCode resp;
            string response = null;
            try
            {
                resp = PostWebRequest(ref response);
            }
            catch(Exception e)
            {
                throw new System.Exception("Registration server connection error!\n" + e.Message);
            }

            incProgress(10);

            if (resp != HttpStatusCode.OK)
            {
                throw new System.Exception("Server responded with an error!\n" + resp);
            }

            incProgress(10);


            /*************************************************/
            /* Check webserver response and get VERANSWER    */
            /*************************************************/
            string strVerAnswer = GetXmlElementContents(RESPONSE_TAG, response);
            // Null here covers a missing tag, a missing closing tag and empty content.
            if (strVerAnswer == null)
            {
                throw new System.Exception("Server response was invalid!\n" + response);
            }

            incProgress(10);

            /*************************************************/
            /* Check response for success                    */
            /*************************************************/
            if (strVerAnswer == STATUS_OKAY)
            {
                // Sets the bar to 100 whatever the summed steps reached.
                mRegWorker.ReportProgress(100);
            }
            else
            {
                throw new System.Exception("Registration Failed!");
            }
        }

        /// <summary>
        /// Reads the purchase ID, name and company from the licence files (*.fkv) in pLicenseDir.
        /// A file ending in FC_BUNDLE.fkv always replaces them; other files are read only while no
        /// ID is found. A failed unzip of any file throws and ends the run.
        /// </summary>
        private void readLicenses(string pLicenseDir)
        {
            if (!Directory.Exists(pLicenseDir))
            {
                return;
            }

            var files = Directory.EnumerateFiles(pLicenseDir, "*.fkv");
            foreach (var licfile in files)
            {
                //Prefer bundle license to a single license; as long as we have no purchase ID,
                //try all possible licenses
                if (licfile.EndsWith("FC_BUNDLE.fkv", StringComparison.CurrentCultureIgnoreCase) || mPaymentID == null)
                {
                    string license = UnzipRegKey(licfile);
                    mPaymentID = GetXmlElementContents(PURCHASE_ID_TAG, license);
                    mRegName = GetXmlElementContents(NAME_TAG, license);
                    mRegCompany = GetXmlElementContents(COMPANY_TAG, license);
                }
            }
        }

        /// <returns>contents of license file</returns>
        internal string UnzipRegKey(string pPath)
        {
            // Runs the helper with --unzip and returns its standard output as the license text.
            // Only a negative exit code counts as failure; zero and positive return the output.
            string stdOut = null;
            int errorCode = 0;

            try
            {
                errorCode = this.ExecRegCmd("--unzip \"" + pPath + "\"", out stdOut);
                incProgress(1);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Failed to exec reg checker!\n" + e.Message);
            }

            if (errorCode < 0)
            {
                if (stdOut != null)
                {
                    throw new System.Exception("Failed to unzip reg file!\n" + stdOut);
                }

                throw new System.Exception("Failed to unzip reg file!\nError code: " + errorCode);
            }

            incProgress(1);
            return stdOut;
        }

        /// <summary>
        /// Executes the license file helper in the [WelviNia] dir
        /// of common application data
        /// </summary>
        /// <returns>errorcode</returns>
        internal int ExecRegCmd(string pArgs, out string pOutput)
        {
            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.Arguments = pArgs;
            procInfo.CreateNoWindow = true;
            procInfo.UseShellExecute = false;
            procInfo.RedirectStandardOutput = true;
            procInfo.WorkingDirectory = @"C:\ProgramData\WelviNia\";
            procInfo.FileName = @"C:\ProgramData\WelviNia\" + REG_CMD_EXE;

            Process proc = Process.Start(procInfo);
            incProgress(1);

            // Output is read to the end before WaitForExit. Otherwise a child that fills the pipe
            // buffer and the wait would block each other.
            pOutput = proc.StandardOutput.ReadToEnd();
            incProgress(1);

            proc.WaitForExit();
            incProgress(1);

            // Read before Close, which makes ExitCode unavailable.
            int errorCode = proc.ExitCode;
            proc.Close();
            incProgress(1);

            return errorCode;
        }

        /// <summary>
        /// Plain text search, not an XML parse. It uses the first "&lt;name&gt;" exactly, so tags
        /// with attributes are not found. Returns null for null input, a missing start or end tag,
        /// or empty content.
        /// </summary>
        internal string GetXmlElementContents(string pElemName, string xml)
        {
            if (xml == null)
            {
                return null;
            }

            string strSearch = "<" + pElemName + ">";
            string endSearch = "</" + pElemName + ">";

            int strStart = xml.IndexOf(strSearch);
            if (strStart == -1)
            {
                return null;
            }
            // Searched from the start tag so a closing tag before it is ignored.
            int endStart = xml.IndexOf(endSearch, strStart);
            if (endStart == -1)
            {
                return null;
            }
            int contStart = strStart + strSearch.Length;
            int contLen = endStart - contStart;
            if (contLen == 0)
            {
                return null;
            }
            return xml.Substring(contStart, contLen);
        }

        /// <summary>
        /// Collects 6-byte addresses of Ethernet and wireless adapters in the order the system
        /// lists them. Each byte becomes three decimal digits, and addresses are joined with "^".
        /// Throws when no address qualifies.
        /// </summary>
        internal string GetMacAddresses()
        {
            string allMacsStr = "";

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in nics)
            {
                incProgress(1);

                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet3Megabit ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                {
                    incProgress(1);

                    PhysicalAddress address = adapter.GetPhysicalAddress();
                    byte[] bytes = address.GetAddressBytes();
                    if (bytes.Length == 6)
                    {
                        String macAddress = String.Format("{0:000}{1:000}{2:000}{3:000}{4:000}{5:000}", bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                        if (allMacsStr == "")
                        {
                            allMacsStr = macAddress;
                        }
                        else
                        {
                            allMacsStr = allMacsStr + "^" + macAddress;
                        }
                    }
                }
            }

            if (allMacsStr == "")
            {
                throw new System.Exception("Failed to find any mac addresses!");
            }

            return allMacsStr;
        }

        internal void CloseApp()
        {
            // Exit code 0 after success, 2 after failure, 1 otherwise.
            Application.Current.Shutdown(mExitCode);
        }

        internal HttpStatusCode PostWebRequest(ref string pResponseString)
        {
            // Values are URL-encoded: the name and company are free text and may hold '&', ' ' or
            // non-ASCII characters, which then reach the body as %XX or '+'.
            string urlParams = string.Format("payment_id={0}&software_id={1}&version_number={2}&mac_address={3}&event_name=ACTIVATE&event_data=&customer_name={4}&platform_id={5}&bundle_id={6}&alt_platform_id={7}&alt_software_id={8}",
                                                            HttpUtility.UrlEncode(mPaymentID),
                                                            HttpUtility.UrlEncode(SoftwareId),
                                                            HttpUtility.UrlEncode(SoftwareVersion),
                                                            HttpUtility.UrlEncode(mMacAddresses),
                                                            HttpUtility.UrlEncode(mRegName + "-" + mRegCompany),
                                                            HttpUtility.UrlEncode(PlatformId),
                                                            HttpUtility.UrlEncode(BundleId),
                                                            HttpUtility.UrlEncode(AltPlatformId),
                                                            HttpUtility.UrlEncode(AltSoftwareId));

            // ContentLength below must equal this byte count.
            byte[] paramBytes = Encoding.ASCII.GetBytes(urlParams);
            WebRequest req = null;
            Stream st = null;
            WebResponse resp = null;
            HttpStatusCode respCode = HttpStatusCode.OK;
            StreamReader srReader = null;

            try
            {
                req = WebRequest.Create(ACTIVE_URL);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                // Must be set before GetRequestStream opens the body.
                req.ContentLength = paramBytes.Length;

                st = req.GetRequestStream();
                // Add the post data to the web request
                st.Write(paramBytes, 0, paramBytes.Length);
                // The body must be closed before GetResponse sends the request.
                st.Close();

                // Error statuses make GetResponse throw WebException, which the caller wraps as a
                // connection error.
                resp = req.GetResponse();

                respCode = ((HttpWebResponse)resp).StatusCode;
                if (respCode == HttpStatusCode.OK)
                {
                    // st now holds the response stream, so the finally block closes that one.
                    st = resp.GetResponseStream();
                    srReader = new StreamReader(st);
                    pResponseString = srReader.ReadToEnd();
                }
                else
                {
                    throw new Exception("Registration server communication error!\n" + ((HttpWebResponse)resp).StatusDescription);
                }
            }
            finally
            {
                if (srReader != null)
                {
                    srReader.Close();
                }
                if (st != null)
                {
                    st.Close();
                }
                if (resp != null)
                {
                    resp.Close();
                }
            }

            // Reached only with OK; every other status throws above.
            return respCode;
        }
        #endregion
    }
}
