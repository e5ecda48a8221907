namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// A feature (PDU) the customer sees and may select.
    /// </summary>
    public class CustomerVisibleFeature
    {
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public bool IsCritical { get; set; }
        public bool IsCustomerVisibleAtInstall { get; set; }
        public bool IsCustomerVisiblePostInstall { get; set; }
        public bool IsIndividuallySelectable { get; set; }
        public bool IsSelected { get; set; }
        public bool IsInternetComponent { get; set; }
        public bool IsToolbar { get; set; }
        public bool IsVisibleOnReconfig { get; set; }

        /// <summary>
        /// A copy of this feature.
        /// </summary>
        public CustomerVisibleFeature Clone()
        {
            return (CustomerVisibleFeature)MemberwiseClone();
        }
    }
}
