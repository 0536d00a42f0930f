/// <summary>
/// A colour correction (LUT) package; its name is shown in the content manager.
/// </summary>
public class ColorCorrectionMetaData : MetaData
{
	public string name;
}
