/*
 * Asks for a device's four-digit PIN. The dialog shows the device name and hands a keypad view
 * model to the PIN view; the view model collects digits and, at four, raises PINCodeEntered with
 * the device's match result. A match closes the dialog with DialogResult true, while a mismatch
 * shows the error text and clears the digits with the "C" key so entry starts over.
 */
using System;
using System.Windows;
using System.Windows.Input;
using IEULite;
using MultiPresenter.View.DisplayDevice.ConnectionSelect;
using MultiPresenter.ViewModel;

namespace MultiPresenter.View.Dialog
{
    /// <summary>
    /// Interaction logic for PINCodeDialog.xaml
    /// </summary>
    public partial class PINCodeDialog : CustomDialogBase
    {
        public PINCodeDialog(IEU_Device device)
        {
            InitializeComponent();
            tbDeviceName.Text = device.name;
            var viewModel = new PINCodeDialogViewModel(device);
            viewModel.PINCodeEntered += ViewModel_PINCodeEntered;
            pinCodeView.DataContext = viewModel;
        }

        void ViewModel_PINCodeEntered(object sender, bool matched)
        {
            if (matched)
            {
                DialogResult = true;
                return;
            }
            tbError.Visibility = Visibility.Visible;
            ((PINCodeDialogViewModel)sender).KeyPadPressed("C");
        }
    }

    /// <summary>
    /// The keypad of PINCodeDialog: checks four digits against the device's PIN.
    /// </summary>
    class PINCodeDialogViewModel : ViewModelBase, IPINCodeView
    {
        private readonly IEU_Device mDevice;
        private string mPINCode = "";

        public PINCodeDialogViewModel(IEU_Device device)
        {
            mDevice = device;
        }

        public event EventHandler<bool> PINCodeEntered;

        public string PINDigit1 { get { return Digit(0); } }
        public string PINDigit2 { get { return Digit(1); } }
        public string PINDigit3 { get { return Digit(2); } }
        public string PINDigit4 { get { return Digit(3); } }

        private string Digit(int index)
        {
            // Missing positions give null; with "27" entered, PINDigit3 and PINDigit4 are null and
            // show empty.
            return index < mPINCode.Length ? mPINCode.Substring(index, 1) : null;
        }

        private ICommand _keyPadPressedCommand = null;
        public ICommand KeyPadPressedCommand
        {
            get
            {
                // The command is created on first use and then cached, so bindings get the same
                // instance.
                return _keyPadPressedCommand ?? (_keyPadPressedCommand = CreateCommand(key => KeyPadPressed(key as string)));
            }
        }

        public void Loaded()
        {
        }

        public void Unloaded()
        {
        }

        public void KeyPadPressed(string key)
        {
            int num;
            // A key that parses as an integer is appended unless four digits are already in; "C"
            // clears everything, and any other key deletes the last digit.
            if (Int32.TryParse(key, out num))
            {
                if (mPINCode.Length < 4)
                {
                    mPINCode += key;
                }
            }
            else if (key == "C")
            {
                mPINCode = "";
            }
            else if (mPINCode.Length > 0)
            {
                mPINCode = mPINCode.Substring(0, mPINCode.Length - 1);
            }
            for (int i = 1; i <= 4; i++)
            {
                RaisePropertyChanged("PINDigit" + i);
            }
            // The event fires whenever a press leaves exactly four digits, including a digit
            // pressed when four are already in.
            if (mPINCode.Length == 4 && PINCodeEntered != null)
            {
                PINCodeEntered(this, mDevice.isEqualToPIN(mPINCode));
            }
        }
    }
}
