/*
 * View model for the registration window. LicenceString is bound with change notification, and
 * PurchaseLicenceCommand opens a purchase page built from localized resources. ActiveProduct
 * submits the licence through the ProgramRegister instance and reports the outcome in a notice
 * window. Success also hides the register entry in the main window view model and marks the
 * registration object as registered.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DataRecovery.Utilities;
using DataRecovery.Utilities.keyManagement;

namespace DataRecovery.ViewModel.Windows
{
    public class RegisterViewModel : ViewModelBase
    {
        private String _licenceString;
        private ICommand _purchaseLicenceCommand = null;


        public string LicenceString
        {
            get { return _licenceString; }
            set
            {
                _licenceString = value;
                this.OnPropertyChanged("LicenceString");
            }
        }

        public ICommand PurchaseLicenceCommand
        {
            get
            {
                // Built anew on every read of the property.
                return new RelayCommand(param => this.PurchaseLicence());
            }
            set
            {
                _purchaseLicenceCommand = value;
            }
        }

        // constructor
        public RegisterViewModel()
        {

        }

        private void PurchaseLicence() 
        {
            String purchaseLicenceURL = "";
            // The family URL is tried first only when the isFamily resource is true; an empty
            // family URL falls through to the general one.
            bool isFamily = LanguageResManager.GetResourceBoolValue("isFamily");
            if (isFamily)
            {
                purchaseLicenceURL = LanguageResManager.GetResourceValue("family_buy_url");
            }
            if (string.IsNullOrEmpty(purchaseLicenceURL)) 
            {
                string buryUrl=LanguageResManager.GetResourceValue("buy_url");
                string productVersion=LanguageResManager.GetResourceValue("Product_Version");
                // When the general URL contains the {0} placeholder, the product version resource
                // is inserted there, so "...?ver={0}" with version "5" becomes "...?ver=5".
                if (buryUrl.Contains("{0}"))
                {
                    purchaseLicenceURL=string.Format(buryUrl,productVersion);
                }
                else
                {
                    purchaseLicenceURL=buryUrl;
                }
            }
            // Nothing is opened when both URLs end up empty.
            if (!String.IsNullOrEmpty(purchaseLicenceURL)) 
            {
                CommonTool.OpenWebPage(purchaseLicenceURL);
            }            
        }


        public bool ActiveProduct()
        {
            String message = "";
            // An empty or null licence returns false without calling the registration object or
            // showing a notice.
            if (String.IsNullOrEmpty(LicenceString))
            {
                return false;
            }
            bool isSuccessUnRegister = false;
            ProgramRegister programReg = ProgramRegister.CreateInstence();
            int result = programReg.RegisterProgram(LicenceString);

            // Only result 0 counts as success and makes the method return true.
            if (result == 0)
            {
                MainWindowManager mainViewManager = MainWindowManager.getInstence();
                if (mainViewManager.MainWindowViewModelObj != null)
                {
                    mainViewManager.MainWindowViewModelObj.RegisterVisiable = Visibility.Collapsed;
                }
                programReg.IsRegister = true;
                message = LanguageResManager.GetResourceValue("text_Register_id_8");
                CommonTool.PopNoticeWindow(message);
                isSuccessUnRegister = true;
            }
            else if (result == -1)
            {
                message = LanguageResManager.GetResourceValue("text_Register_id_9");
                CommonTool.PopNoticeWindow(message);
            }
            else if (result == -2)
            {
                message = LanguageResManager.GetResourceValue("text_Register_id_9");
                CommonTool.PopNoticeWindow(message);
            }
            else
            {
                message = LanguageResManager.GetResourceValue("text_Register_id_9");
                CommonTool.PopNoticeWindow(message);
            }

            return isSuccessUnRegister;
        }
    }
}
