/*
 * Bundles the vertex buffer, index buffer, transform and vertex and primitive counts of one piece
 * of geometry. Environ.Chunks keeps a list of these.
 */
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;

namespace BrothersForeverNS
{
    public class Masschunk
    {
        public VertexBuffer VB;
        public IndexBuffer IB;
        public Matrix Matrix;
        public int VCount, PrimitiveCount;

        public Masschunk(VertexBuffer vb, IndexBuffer ib, Matrix m, int vcount, int primcount)
        {
            VB = vb;
            IB = ib;
            Matrix = m;
            VCount = vcount;
            PrimitiveCount  = primcount;
        }
    }
}
