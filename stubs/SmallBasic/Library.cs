// Stand-in for the Small Basic library (Microsoft.SmallBasic.Library): Primitive, Small Basic's value, and the
// members Program.cs calls. Primitive holds text; where both sides read as numbers, + adds them, otherwise it
// joins the text; * multiplies; < and > give "True" or "False". Left out: arrays, every other operator and
// library object, and the text and graphics windows (none is shown, so PauseIfVisible does not pause).
using System.Globalization;

namespace Microsoft.SmallBasic.Library
{
    public struct Primitive
    {
        private readonly string text;

        public Primitive(string text)
        {
            this.text = text ?? "";
        }

        private bool IsNumber
        {
            get { decimal number; return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number); }
        }

        // Text that is not a number counts as 0.
        private decimal Number
        {
            get { decimal number; decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number); return number; }
        }

        public static implicit operator Primitive(string value)
        {
            return new Primitive(value);
        }

        public static implicit operator Primitive(decimal value)
        {
            return new Primitive(value.ToString(CultureInfo.InvariantCulture));
        }

        public static implicit operator Primitive(int value)
        {
            return (decimal)value;
        }

        public static Primitive operator +(Primitive left, Primitive right)
        {
            return left.IsNumber && right.IsNumber ? left.Number + right.Number : (Primitive)(left.ToString() + right.ToString());
        }

        public static Primitive operator *(Primitive left, Primitive right)
        {
            return left.Number * right.Number;
        }

        public static Primitive operator <(Primitive left, Primitive right)
        {
            return left.Number < right.Number ? "True" : "False";
        }

        public static Primitive operator >(Primitive left, Primitive right)
        {
            return left.Number > right.Number ? "True" : "False";
        }

        public static bool ConvertToBoolean(Primitive primitive)
        {
            return string.Equals(primitive.ToString(), "True", System.StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return text ?? "";
        }
    }

    public static class TextWindow
    {
        public static void PauseIfVisible()
        {
        }
    }
}

namespace Microsoft.SmallBasic.Library.Internal
{
    public static class SmallBasicApplication
    {
        public static void BeginProgram()
        {
        }

        public static void EndProgram()
        {
        }
    }
}
