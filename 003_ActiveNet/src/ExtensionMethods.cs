/*
 * Climbs the Parent chain, starting at the control itself, to the first control of exactly the
 * given type. If there is none, the null parent throws, the exception is caught and null is
 * returned.
 */
using System;
using System.Windows.Forms;

namespace ActiveNet
{
    public static class ExtensionMethods
    {
        public static Control GetParentWithType(this Control thisControl, Type type)
        {
            Control thisParent = thisControl;
            try
            {
                while (thisParent.GetType() != type)
                {
                    thisParent = thisParent.Parent;
                }
            }
            catch (Exception)
            {
                thisParent = null;
            }
            return thisParent;
        }
    }
}
