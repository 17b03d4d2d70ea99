using System;
using System.Collections.Generic;
using Interface.Model;
using OrderProcess.Helpers;
using Shipment;

namespace OrderProcess.ViewModel
{
    /// <summary>
    /// Edits a copy of an order's shipping address; verifies it through DAZzle as
    /// CheckAddressExecute does and writes it back to the order.
    /// </summary>
    public class EditAddressViewModel : ObservableObject
    {
        /// <summary>
        /// The order itself changes only when UpdateOrderAddress copies the clone back. Edits and
        /// verification results go to the clone first.
        /// </summary>
        readonly Orders order;
        readonly Orders clone;
        /// <summary>
        /// Set by every address setter and cleared when a verification completes, whether it passed
        /// or not.
        /// </summary>
        bool isAddressChanged;
        string firstName;
        string lastName;
        string street;
        string suiteNum;
        string city;
        string state;
        string zipCode;
        string country;
        string verifyMessage;

        public EditAddressViewModel(Orders order)
        {
            this.order = order;
            this.clone = order.DeepClone();
            firstName = order.ReceiverFirstName;
            lastName = order.ReceiverLastName;
            street = order.ShipFirstAddress;
            suiteNum = order.ShipSecondAddress;
            city = order.ShipCity;
            state = order.ShipStateOrRegion;
            zipCode = order.ShipPostalCode;
            country = order.CountryCode;
            verifyMessage = order.AddressErrorMessage;
        }

        /// <summary>
        /// Setters only mark the address changed. IsNeedVerify reads that mark.
        /// </summary>
        public string FirstName { get { return firstName; } set { firstName = value; Changed(); } }
        public string LastName { get { return lastName; } set { lastName = value; Changed(); } }
        public string Street { get { return street; } set { street = value; Changed(); } }
        public string SuiteNum { get { return suiteNum; } set { suiteNum = value; Changed(); } }
        public string City { get { return city; } set { city = value; Changed(); } }
        public string State { get { return state; } set { state = value; Changed(); } }
        public string ZipCode { get { return zipCode; } set { zipCode = value; Changed(); } }
        public string Country { get { return country; } set { country = value; Changed(); } }

        /// <summary>
        /// The last verification's result.
        /// </summary>
        public string VerifyMessage
        {
            get { return verifyMessage; }
            set
            {
                verifyMessage = value;
                this.RaisePropertyChanged(vm => vm.VerifyMessage);
            }
        }

        /// <summary>
        /// A changed address is verified before it is saved, except for standard accounts, which
        /// do not verify through DAZzle.
        /// </summary>
        public bool IsNeedVerify
        {
            // IsStandartAccount is read from the shared OrderViewModel on every get, so the result
            // follows that view model's current account.
            get { return isAddressChanged && !ViewModelLocator.OrderViewModel.IsStandartAccount; }
        }

        /// <summary>
        /// DazzleXmlWriter reads the clone, so this must run before a verification writes its input
        /// file.
        /// </summary>
        public void UpdateCloneObject()
        {
            clone.ReceiverFirstName = FirstName;
            clone.ReceiverLastName = LastName;
            clone.ShipFirstAddress = Street;
            clone.ShipSecondAddress = SuiteNum;
            clone.ShipCity = City;
            clone.ShipStateOrRegion = State;
            clone.ShipPostalCode = ZipCode;
            clone.CountryCode = Country;
        }

        /// <summary>
        /// Besides the address, this copies the return code, delivery point and failure flag that
        /// verification set on the clone. The caller must have run UpdateCloneObject, or the last
        /// edits are lost.
        /// </summary>
        public void UpdateOrderAddress()
        {
            order.ReceiverFirstName = clone.ReceiverFirstName;
            order.ReceiverLastName = clone.ReceiverLastName;
            order.ShipFirstAddress = clone.ShipFirstAddress;
            order.ShipSecondAddress = clone.ShipSecondAddress;
            order.ShipCity = clone.ShipCity;
            order.ShipStateOrRegion = clone.ShipStateOrRegion;
            order.ShipPostalCode = clone.ShipPostalCode;
            order.CountryCode = clone.CountryCode;
            order.ToReturnCode = clone.ToReturnCode;
            order.ToDeliveryPoint = clone.ToDeliveryPoint;
            order.AddressVerificationFailed = clone.AddressVerificationFailed;
            order.AddressErrorMessage = clone.AddressErrorMessage;
        }

        /// <summary>
        /// Sends the edited address to DAZzle; verified is called once it passed.
        /// </summary>
        public void VerifyAddress(Action verified)
        {
            UpdateCloneObject();
            // Ticks give each run its own input and output file names. The same postfix must name
            // both of them.
            var postfix = DateTime.Now.Ticks;
            var dazzleXmlWriter = new DazzleXmlWriter(StaticHolder.InputToDazzleXmlFileName(postfix), StaticHolder.DazzleLayoutFileName, StaticHolder.DazzleAddressVerificationOutputXmlFileName(postfix));
            dazzleXmlWriter.Write(new List<Orders> { clone }, isgetTrackingNumber: false);
            // DAZzle is started before the communicator begins waiting for its output file.
            ViewModelLocator.OrderViewModel.RunDaZzleWithXML(StaticHolder.InputToDazzleXmlFileName(postfix));

            VerifyMessage = "Verifying...";
            var communicator = new DazzleCommunicator();
            communicator.Completed += (s, e) =>
            {
                // Cleared even when verification failed, so IsNeedVerify stays false until the
                // next edit. Only a passed address calls verified.
                isAddressChanged = false;
                VerifyMessage = clone.AddressErrorMessage;
                if (!clone.AddressVerificationFailed && verified != null)
                {
                    verified();
                }
            };
            communicator.VerifyShippingAddress(StaticHolder.DazzleAddressVerificationOutputXmlFileName(postfix), new List<Orders> { clone });
        }

        void Changed()
        {
            isAddressChanged = true;
        }
    }
}
