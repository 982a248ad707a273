/*
 * Event name constants, each initialised to a string equal to its own property name. The setters
 * are public, so any code can reassign a value for the whole process.
 */
namespace HardwareInfo.UI.Module
{
    public static class FirdayEventId
    {
        public static string ONCLICK_COPY { get; set; } = "ONCLICK_COPY";
        public static string ONCLICK_CLEAR { get; set; } = "ONCLICK_CLEAR";
        public static string ONCLICK_CLOSE { get; set; } = "ONCLICK_CLOSE";
        public static string ONCLICK_Export { get; set; } = "ONCLICK_Export";
        public static string ONCLICK_MENUCOPY { get; set; } = "ONCLICK_MENUCOPY";
        public static string ONCLICK_MENUCUT { get; set; } = "ONCLICK_MENUCUT";
        public static string ONCLICK_MENUPASTE { get; set; } = "ONCLICK_MENUPASTE";

        public static string CONTENT_SELECTED { get; set; } = "CONTENT_SELECTED";

        public static string ONCLICK_LONGSPEAK { get; set; } = "ONCLICK_LONGSPEAK";
    }
}
