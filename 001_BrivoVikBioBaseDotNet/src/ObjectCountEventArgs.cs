/*
 * Pairs the handler delegate with an argument class that carries one ObjectCountCode. The code is
 * set in the constructor and read back through the ObjectCount property.
 */
namespace BrivoVik.BioBaseDotNet
{
    public delegate void ObjectCountEventHandler(object sender,
        ObjectCountEventArgs e);

    public class ObjectCountEventArgs : System.EventArgs
    {
        private ObjectCountCode m_ObjectCount;

        public ObjectCountEventArgs(ObjectCountCode objectCount)
        {
            m_ObjectCount = objectCount;
        }

        public ObjectCountCode ObjectCount
        {
            get { return m_ObjectCount; }
        }
    }
}
