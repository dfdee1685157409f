/*
 * Names the brands whose folder names the configuration loader can switch to.
 */
namespace SolneRen
{
    public enum BrandName { ALRIRIO, GATEWAY, CALMELIXBELL, PELRAVO }
}
