namespace UpdateApplication
{
    /// <summary>
    /// The current user's key that holds the update settings and dates of an OEM's product
    /// (AutomaticUpdate, UpdateInterval, UpdatedDate, LastMustShowDate): the product name from the
    /// OEM's .ctm, except for the doPdf OEM, whose values stand under novaPDF's name.
    /// </summary>
    public static class UpdateRegistry
    {
        public static string UserKey(string productName, string majorVersion, string oemID)
        {
            if (oemID == "doPdf" + majorVersion + "_Prilaria")
                return @"SOFTWARE\Prilaria\novaPDF " + majorVersion + @"\" + oemID;
            return @"SOFTWARE\Prilaria\" + productName + " " + majorVersion + @"\" + oemID;
        }
    }
}
