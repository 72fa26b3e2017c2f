/*
 * Models a report theme as a named record wrapping a theme object, with create and update bodies
 * that omit the identifier. The theme object holds colors and four text classes, each with a
 * color, a font face and an integer size.
 */
namespace TELTARO.BIHub.API.Admin.Models
{
    public class Theme
    {
        public Guid ThemeId { get; set; }
        public string ThemeName { get; set; }
        /// <summary>
        /// Nested object holding the colors and text styles; ThemeName above is stored separately
        /// from its Name.
        /// </summary>
        public ThemeObject ThemeObject { get; set; }
    }

    public class ThemeRequestBody
    {
        public string ThemeName { get; set; }
        public ThemeObject ThemeObject { get; set; }
    }

    public class ThemeUpdateRequestBody
    {
        public string ThemeName { get; set; }
        public ThemeObject ThemeObject { get; set; }

    }

    public class ThemeObject
    {
        public string Name { get; set; }
        /// <summary>
        /// Colors are kept as a list of strings in the order given.
        /// </summary>
        public List<string> DataColors { get; set; }
        public string Background { get; set; }
        public string Foreground { get; set; }
        public string TableAccent { get; set; }
        public TextClasses TextClasses { get; set; }
    }

    public class TextClasses
    {
        public TextClass Label { get; set; }
        public TextClass Callout { get; set; }
        public TextClass Title { get; set; }
        public TextClass Header { get; set; }

    }

    public class TextClass
    {
        public string Color { get; set; }
        public string FontFace { get; set; }
        /// <summary>
        /// Integer, so fractional font sizes cannot be stored.
        /// </summary>
        public int FontSize { get; set; }
    }
}
