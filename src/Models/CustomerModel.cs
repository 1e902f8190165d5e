/*
 * Carries one customer record as read from JSON, with contact and billing fields kept as plain
 * strings and no logic of its own. CustomerDetails deserializes the Customers endpoint's body into
 * it and keeps only cusid and cus_name, which it copies into the StaffView that becomes
 * App.CurrentUser.
 */
using System;

namespace FusionClientApp.Models
{
    public class CustomerModel
    {
        public string adr1_bill { get; set; }
        public string adr2_bill { get; set; }
        public string adres1 { get; set; }
        public string adres2 { get; set; }
        public string bill_e_mail { get; set; }
        public string bill_fphn { get; set; }
        public string bill_ophn { get; set; }
        public string billtocon { get; set; }
        public string CardNumber { get; set; }
        public bool CardNumberIsToken { get; set; }
        public string cct_text { get; set; }
        public string central_ch { get; set; }
        public string central_cr { get; set; }
        public string city_bill { get; set; }
        public string cred_expir { get; set; }
        public string cred_name { get; set; }
        public string ctry_bill { get; set; }
        public string cus_bname { get; set; }
        public string cus_city { get; set; }
        public string cus_ctry { get; set; }
        public string cus_fax { get; set; }
        public string cus_hphn { get; set; }
        public string cus_mphn { get; set; }
        /// <summary>
        /// Becomes StaffView.Name after a successful customer lookup.
        /// </summary>
        public string cus_name { get; set; }
        public string cus_ophn { get; set; }
        public string cus_pwd { get; set; }
        public string cus_rep { get; set; }
        public string cus_st { get; set; }
        public string cus_status { get; set; }
        public string cus_vtype { get; set; }
        public string cus_zip { get; set; }
        public string cus2bill { get; set; }
        public string cus2name { get; set; }
        /// <summary>
        /// Becomes StaffView.StaffId, which GetCustomerEvents places in the events request path.
        /// </summary>
        public int cusid { get; set; }
        public string cussper { get; set; }
        public string e_mail { get; set; }
        public string nicknm { get; set; }
        /// <summary>
        /// Nullable so that a JSON null can deserialize; a plain decimal property would make
        /// Json.NET reject it.
        /// </summary>
        public Nullable<decimal> ophn_ext { get; set; }
        public string refrby { get; set; }
        public string stat_bill { get; set; }
        public string taxid { get; set; }
        public string zip_bill { get; set; }
    }
}
