namespace ChatWpfLibrary.objects
{
    /// <summary>
    /// The contact of a vCard (.vcf) message: empty strings and no image when the card could not be read
    /// </summary>
    public class ContactInfo
    {
        /// <summary>
        /// FN of the card, else the given and family name of its N
        /// </summary>
        public string FormattedName { get; set; } = "";

        /// <summary>
        /// The first TEL of the card
        /// </summary>
        public string Telephone { get; set; } = "";

        /// <summary>
        /// The PHOTO of the card (decoded bytes), null when the card has none
        /// </summary>
        public byte[] Image { get; set; }
    }
}
