/*
 * Reports whether the running Windows has major version 6 or higher.
 */
using System;

namespace SolneRen
{
    public static class VistaSecurity
    {
        public static bool IsVistaOrHigher()
        {
            return Environment.OSVersion.Version.Major >= 6;
        }
    }
}
