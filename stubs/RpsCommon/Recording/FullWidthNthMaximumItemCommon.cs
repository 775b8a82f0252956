// Stand-in for RpsCommonDomain.Recording.FullWidthNthMaximumItemCommon of the outside RpsCommon library:
// the width of a blockade measured at a fraction of its magnitude.
namespace RpsCommonDomain.Recording;

public class FullWidthNthMaximumItemCommon
{
    public double BlockadeMagnitudeFactor { get; set; }

    public double Duration_s { get; set; }
}
