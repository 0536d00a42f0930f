public class AuxiliaryBuildingAI : PlayerBuildingAI
{
}
