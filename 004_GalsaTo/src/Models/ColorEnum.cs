/*
 * Holds named colour constants, mostly lowercase #rrggbb hex strings, visible only inside this
 * assembly; being const, their values are copied into calling code at compile time.
 */
namespace GalsaTo.Models
{
    internal static class ColorEnum
    {
        public const string AMARILLO = "#ffff00";
        public const string AMARILLO_CLARO = "#ffffe0";
        public const string AZUL = "#0000ff";
        public const string AZUL_CLARO = "#add8e6";
        public const string BLANCO = "#ffffff";
        public const string CAFE = "#a52a2a";
        public const string CAFE_CLARO = "#d2b48c";
        public const string CYAN = "#00ffff";
        public const string GRIS = "#808080";
        public const string GRIS_CLARO = "#d3d3d3";
        public const string MAGENTA = "#ff00ff";
        public const string MORADO = "#800080";
        public const string MORADO_CLARO = "#9370db";
        public const string NARANJA = "#ffa600";
        public const string NEGRO = "#000000";
        public const string ROJO = "#ff0000";
        public const string ROSA = "#ffc0cb";
        public const string ROSA_CLARO = "#ffb6c1";
        public const string VERDE = "#008000";
        public const string VERDE_CLARO = "#90ee90";
        public const string VIOLETA = "#ee82ee";
        /// <summary>
        /// Unlike the others this is plain text, not a hex value.
        /// </summary>
        public const string SIN_COLOR = "SinColor";
        /// <summary>
        /// Null rather than a string, so anything reading it must handle null.
        /// </summary>
        public const string IMAGEN = null;
    }

}
