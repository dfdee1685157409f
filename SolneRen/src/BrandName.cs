using System.Management;
using Microsoft.Win32;

namespace SolneRen
{
    public enum BrandName { ALRIRIO, GATEWAY, CALMELIXBELL, PELRAVO }
}
