namespace ElnoTix.Util
{
    internal static partial class ArtSpec
    {
        internal enum LayerKind { File, CardsBanner }

        // One picture layer of a card's artwork: a file (or a kind that supplies its own picture),
        // its position, draw order and size.
        internal sealed class Layer
        {
            internal readonly string File;
            internal readonly LayerKind Kind;
            internal readonly float X, Y, Z, W, H;

            internal Layer(string file, float X, float Y, float Z, float W, float H) : this(file, LayerKind.File, X, Y, Z, W, H) { }

            internal Layer(string file, LayerKind kind, float X, float Y, float Z, float W, float H)
            {
                File = file;
                Kind = kind;
                this.X = X; this.Y = Y; this.Z = Z; this.W = W; this.H = H;
            }
        }
    }
}
