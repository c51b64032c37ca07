/*
 * Data shapes exchanged with the web API as JSON and kept on the device: credentials and saved
 * accounts, the login answer with the customer's card data, rewards, subscriptions, repeat
 * purchases, stores, movements and the period filter. Most are public fields filled by
 * Newtonsoft.Json; the logic is limited to Reward's points text and Store's position test.
 */
using System;
using System.Collections.Generic;
using FidelityCardMobileLibrary.DataProvider;

namespace FidelityCardMobileLibrary.Models {
    /// <summary>
    /// Credentials typed at login; a BAID of 0 means none given.
    /// </summary>
    public class CustomerAccount {
        public string Username;
        public string Password;
        public int BussinessAdministratorID;

        public CustomerAccount(string username, string password, int baID) {
            Username = username;
            Password = password;
            BussinessAdministratorID = baID;
        }
    }

    /// <summary>
    /// A saved account with the last login result.
    /// </summary>
    public class CustomerAccountData {
        public string Username = "";
        /// <summary>
        /// Password stays "" when the customer chose not to store it; auto-login, re-login and the
        /// password change all treat "" as no saved password.
        /// </summary>
        public string Password = "";
        public int BussinessAdministratorID;
        /// <summary>
        /// AddOrUpdateAccount reads Customer.BussinesAdministratorID here to tell apart saved
        /// accounts with the same username.
        /// </summary>
        public CustomerLoginResult LoginResult;
    }

    public class CustomerLoginResult : APIResult {
        /// <summary>
        /// The token stays "" until the server sends one; an empty token makes CheckReLoginAndExec
        /// log in again before running its action.
        /// </summary>
        public string Token = "";
        public Customer Customer;
        public string BADescription;
        /// <summary>
        /// This is a bit mask; CustomerGlobalData tests the IsActiveACircuit bit of
        /// BussinessAdministratorFlags in it.
        /// </summary>
        public int BAFlags;
        public int BAResellerID;
        /// <summary>
        /// With LoginCount, this decides in DoActionOnCardAppears whether WebPageUrl opens. Always
        /// opens it, and OnFirstLogin opens it only while LoginCount is 1 or less, so not on a
        /// second login.
        /// </summary>
        public ShowWebPageMode ShowWebPageMode;
        public string WebPageUrl;
        public int LoginCount;
        public int CurrentVFCVersionCode;
        /// <summary>
        /// Set by the server when the username exists at several businesses and no valid BAID
        /// was given.
        /// </summary>
        public bool BAIDRequired;
    }

    public class Customer {
        public int CustomerID;
        public int CustomersGroupID;
        public int BussinesAdministratorID;
        public int CompanyOwnerID;
        public string CardCode;
        /// <summary>
        /// After a booking or retiring, this is overwritten with RewardActionResult.Points before
        /// the balance is redrawn.
        /// </summary>
        public decimal Points;
        public decimal Credit;
        public decimal DiscountCredit;
        public int Flags;
        public string FirstName;
        public string LastName;
        public string Address;
        public string ZipCode;
        public string City;
        public string Province;
        public string Country;
        public bool Male;
        public DateTime? BornDate;
        public string EMail;
        public string MobilePhone;
        public string Telephone;
        public int DocumentTypeID;
        public string DocumentNumber;
        public string DocumentIssuedBy;
        public DateTime? DocumentIssuedDate;
        public string TaxCode;
        public int SMSSendType;
        public int EMailSendType;
        public bool AllowProfiling;
    }

    public class Product {
        /// <summary>
        /// Only IDs above 0 have a catalogue image to download, saved under ImageIDFilename.
        /// </summary>
        public int ImageID;
    }

    public class Reward {
        public int RewardID;
        public string Name;
        /// <summary>
        /// The Product starts empty, so a reward whose JSON has no product still has one; a JSON
        /// null replaces it with null, which the image download checks.
        /// </summary>
        public Product Product = new Product();
        public ClaimingModeType ClaimingMode = ClaimingModeType.Point;
        public decimal Points;
        public decimal PointsWithClaime;
        public decimal Claime;

        /// <summary>
        /// Points alone, points plus a payment, or either of the two, by ClaimingMode.
        /// </summary>
        public string GetPointsDescription() {
            // For example, Both with Points 150 and PointsWithClaime 100 gives "150 o 100 + "
            // followed by Claime as currency with two decimals in the current culture.
            string withClaime = CustomerUtils.PointsToString(PointsWithClaime) + " + " + Claime.ToString("C2");
            switch (ClaimingMode) {
                case ClaimingModeType.PointsWithClaime:
                    return withClaime;
                case ClaimingModeType.Both:
                    return CustomerUtils.PointsToString(Points) + " o " + withClaime;
                default:
                    return CustomerUtils.PointsToString(Points);
            }
        }
    }

    public class Subscription {
        public string Name;
    }

    public class CustomerSubscription {
        public Subscription Subscription;
        public int AvailableProducts;
    }

    public class RepeatPurchas {
        public string Name;
    }

    public class CustomerRepeatPurchas {
        public RepeatPurchas RepeatPurchas;
        public int ProductsConsumed;
    }

    public class Store {
        public string StoreName;
        public string Address;
        public string City;
        public string Province;
        /// <summary>
        /// Either coordinate missing makes HasPosition false, which drops the store from the map
        /// and leaves its Distance null.
        /// </summary>
        public double? Latitude;
        public double? Longitude;
        /// <summary>
        /// Kilometres from the device, computed on the device; null when unknown.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double? Distance;

        public bool HasPosition {
            get { return Latitude.HasValue && Longitude.HasValue; }
        }
    }

    public class CustomerMoviment {
        public DateTime Date;
        public string OperationTypeDescription;
        public decimal AmountOfPurchase;
        public decimal AmountReceived;
        public decimal PointsMoviment;
        public decimal CreditMoviment;
        public decimal DiscountMoviment;
    }

    /// <summary>
    /// Sent as the JSON body of the movements request.
    /// </summary>
    public class PeriodFilterModel {
        /// <summary>
        /// A StatisticPeriodTypes number.
        /// </summary>
        public int PeriodType;
    }

    /// <summary>
    /// Answer of a booking or retiring: the customer's balance after it.
    /// </summary>
    public class RewardActionResult : APIResult {
        public decimal Points;
    }
}
