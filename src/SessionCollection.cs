/*
 * Wraps a ddfplus session collection for COM clients: Names is forwarded as is, and each looked-up
 * session is wrapped in a new Session.
 */
namespace DDFPBridge
{
    public class SessionCollection : ISessionCollection
    {
        private ddfplus.ISessionCollection sessionCollection;

        public SessionCollection(ddfplus.ISessionCollection sessionCollection)
        {
            this.sessionCollection = sessionCollection;
        }

        public string[] Names
        {
            get { return sessionCollection.Names; }
        }

        /// <summary>
        /// Every call builds a fresh Session wrapper, so two lookups of the same session return
        /// distinct COM objects.
        /// </summary>
        public ISession GetSession(SESSIONS session)
        {
            return new Session(sessionCollection[(ddfplus.SESSIONS)session]);
        }

        public ISession GetSession(string session)
        {
            return new Session(sessionCollection[session]);
        }
    }
}
