/*
 * Holds one variable binding from a ManagerSession and exposes values picked out of session
 * replies. The constructors bind an OID through VarBind and then call Refresh or Refresh1, which
 * replace the stored bindings with elements of the replies from Get, Get1 or Get2. Each property
 * reads element 1 of its binding, and Oid reads element 0 as a uint array. Refresh, Refresh1 and
 * the first constructor swallow exceptions, so fields assigned before a failure keep their new
 * values and the rest stay as before.
 */
using System;

namespace WelnoRel.SAMS.CABusinessLogicLayer
{
    public class ManagerItem
    {
        protected ManagerSession sess;
        private Universal varbind;
        private Universal varbind2;
        private Universal varbind3;
        private Universal varbind4;
        private Universal varbindLoc;
        private Universal varbindLastBoot;

        /// <summary>
        /// If the backing binding was never set, these getters throw a NullReferenceException.
        /// </summary>
        public Universal Value
        {
            get
            {
                return varbind[1];
            }
        }

        public uint[] Oid
        {
            get
            {
                return (uint[])varbind[0].Value;
            }
        }        

        public Universal Value1
        {
            get
            {
                return varbind2[1];
            }
        }
             

        public Universal Value2
        {
            get
            {
                return varbind3[1];
            }
        }

        public Universal Value3
        {
            get
            {
                return varbind4[1];
            }
        }

        public Universal ValueLoc
        {
            get
            {
                return varbindLoc[1];
            }
        }

        public Universal ValueLastBoot
        {
            get
            {
                return varbindLastBoot[1];
            }
        }
        

        public ManagerItem()
        {
        }

        public ManagerItem(ManagerSession s, uint[] oid)
        {
            try
            {
                sess = s;
                // A failure here or in Refresh still yields an object, with varbind possibly null.
                varbind = s.VarBind(oid);
                this.Refresh();
            }
            catch (Exception)
            {

            }
        }

        public ManagerItem(ManagerSession s, uint[] oid, int num)
        {
            // Here exceptions from VarBind propagate, and num is never read.
            sess = s;
            varbind = s.VarBind(oid);
            this.Refresh1();
        }

        public ManagerItem(ManagerSession s, Universal v)
        {
            // No session query is made, so only Value and Oid are backed.
            sess = s;
            varbind = v;
        }

        public void Refresh()
        {
            try
            {
                // Later calls send this returned binding, not the original one, and each reads a
                // different reply index; varbind2 and varbindLastBoot both take index 2.
                varbind = sess.Get(new Universal[] { varbind })[0];
                varbind2 = sess.Get(new Universal[] { varbind })[2];
                varbind3 = sess.Get(new Universal[] { varbind })[4];
                varbind4 = sess.Get(new Universal[] { varbind })[6];
                varbindLoc = sess.Get(new Universal[] { varbind })[5];
                varbindLastBoot = sess.Get(new Universal[] { varbind })[2];

            }
            catch
            {

            }
        }

        public void Refresh1()
        {
            try
            {
                varbind = sess.Get1(new Universal[] { varbind })[0];
                // Get2 receives the binding that Get1 just returned.
                varbind2 = sess.Get2(new Universal[] { varbind })[0];
            }
            catch
            {

            }
        }
    }
}
