/// <summary>
/// A colour correction (LUT) package.
/// </summary>
public class ColorCorrectionMetaData : MetaData
{
}
