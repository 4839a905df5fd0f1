// Stand-in for the maker's licence library (JaldaRel.Licensing.Wrapper), answering for a licence server
// that always refuses: no key is made or accepted, so no start passes the gate.
using System;

namespace JaldaRel.Licensing.Wrapper
{
    public enum eLicMode
    {
        eLmTrial = 1,
        eLmReg = 2,
        eLmNETWithRetrialR = 3
    }

    public struct CLib4TeamInitParams
    {
        public string strProductName;
        public string strProductShortName;
        public string strCustIDString;
        public string strLanguage;
        public string strLegalCopyright;
        public string strComments;
        public string strFileDescription;
        public string strProductURL;
        public bool bDisableWelcomeScr;
        public eLicMode eLicMode;
        public IntPtr hLogoAbout;
        public IntPtr hLogo;
        public IntPtr hMainIcon;
    }

    public class CLib4Team
    {
        /// <summary>Result of InitNET when the licence server refuses the product.</summary>
        public const int LicenceRefused = 1;

        public void InitParams(ref CLib4TeamInitParams initParams, string modulePath)
        {
            initParams = new CLib4TeamInitParams();
        }

        /// <summary>Asks the licence server; it refuses every product, user and date.</summary>
        public int InitNET(ref CLib4TeamInitParams initParams)
        {
            return LicenceRefused;
        }

        /// <summary>No working mode is ever granted.</summary>
        public int GetWorkingMode()
        {
            return 0;
        }

        public bool Activate()
        {
            return false;
        }

        public void ShowContextHelp(string id)
        {
        }

        public void ReportProblem()
        {
        }

        public void ShowAbout()
        {
        }

        public void ShowWelcomeScreen(bool modal, bool fromCommandLine)
        {
        }
    }
}
