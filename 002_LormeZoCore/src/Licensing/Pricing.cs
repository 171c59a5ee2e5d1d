using LormeZo.Core.Localization;

namespace LormeZo.Core.Licensing
{
    /// <summary>Цена выбирается по языку интерфейса: EN ⇒ USD, иначе ⇒ THB.</summary>
    public static class Pricing
    {
        public const string Thb = "฿299";
        public const string Usd = "US$14.99";
        /// <summary>
        /// This is evaluated on each read, so switching the language changes the price shown right
        /// away.
        /// </summary>
        public static string Price { get { return L.IsEnglish ? Usd : Thb; } }
    }
}
