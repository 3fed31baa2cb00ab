// Part of the stand-in for the platform: the check that a caller holds a key flag (the right to read a
// secret such as a password). The stand-in grants no key flag, so the check always refuses.
using System.Security;

public static class CodeAccessSecurity
{
    public static void AssertCallerHasKeyFlag(string stKeyFlag)
    {
        throw new SecurityException("The caller has no key flag '" + stKeyFlag + "'.");
    }
}
