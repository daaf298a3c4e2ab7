using System;

namespace Lantedor.Mobile.Core.Attributes
{
    /// <summary>
    /// Enables automation systems for the app to set the text of an
    /// element that has this attribute. This excludes localization.
    /// </summary>
    public class TextAttribute : Attribute
    {
        /// <summary>
        /// Text indicating the type of the form.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Indicates whether to localize the <see cref="Text"/>
        /// property before setting the text.
        /// </summary>
        public bool Localize { get; }

        /// <summary>Ctor</summary>
        /// <param name="text">Getter of <see cref="Text"/></param>
        public TextAttribute(string text) : this(text, localize: false){}

        /// <summary>Ctor</summary>
        /// <param name="text">Getter of <see cref="Text"/></param>
        /// <param name="localize">Getter of <see cref="Localize"/></param>
        public TextAttribute(string text, bool localize)
        {
            // The text is stored exactly as given, without null checks or localization. Whoever
            // reads the attribute decides what to do based on Localize.
            Text = text;
            Localize = localize;
        }
    }
}
