/// <summary>
/// A manager that follows terrain changes: TerrainUpdated while the changed areas are rebuilt,
/// AfterTerrainUpdate once they are done.
/// </summary>
public interface ITerrainManager
{
	void TerrainUpdated(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea);

	void AfterTerrainUpdate(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea);
}
