// Stand-in for Unity's UnityEngine.Sprite and UnityEngine.Font (engine not available here): plain assets holding
// what they were made from; nothing is drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite { m_Texture = texture, m_Rect = rect, name = texture.name };
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
