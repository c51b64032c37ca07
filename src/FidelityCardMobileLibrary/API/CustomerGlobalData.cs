using System.Collections.Generic;
using FidelityCardMobileLibrary.Models;

namespace FidelityCardMobileLibrary.API {
    public class GeoPosition {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public GeoPosition(double latitude, double longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    /// <summary>
    /// The logged-in customer's data shared by every screen.
    /// </summary>
    public class CustomerGlobalData {
        public CustomerLoginResult CustomerLoginResult;
        public GeoPosition CurrentGeoPosition;
        public List<Reward> CurrentCustomerRewards;
        public List<CustomerSubscription> CurrentCustomerSubscriptions;
        public List<CustomerRepeatPurchas> CurrentCustomerRepeatPurchases;
        public List<Reward> CurrentCatalogue;
        public List<Store> CurrentStores;

        /// <summary>
        /// The data needs none of the device's services yet; the app hands them in all the same.
        /// </summary>
        public CustomerGlobalData(CustomerUtils utils) {
        }

        public void Init() {
            CustomerLoginResult = null;
            CurrentGeoPosition = null;
            CurrentCustomerRewards = null;
            CurrentCustomerSubscriptions = null;
            CurrentCustomerRepeatPurchases = null;
            CurrentCatalogue = null;
            CurrentStores = null;
        }

        /// <summary>
        /// True when the logged-in customer's business belongs to a circuit of shops.
        /// </summary>
        public bool IsActiveACircuit {
            get {
                return CustomerLoginResult != null && (CustomerLoginResult.BAFlags & (int)BussinessAdministratorFlags.IsActiveACircuit) != 0;
            }
        }
    }
}
