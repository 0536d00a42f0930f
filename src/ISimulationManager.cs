using ColossalFramework;
using ColossalFramework.IO;

/// <summary>
/// A manager the simulation thread steps; SimulationManager also hands it the loaded data's
/// early, update and late stages and asks it for the containers a save writes.
/// </summary>
public interface ISimulationManager
{
	string GetName();

	ThreadProfiler GetSimulationProfiler();

	void SimulationStep(int subStep);

	void EarlyUpdateData();

	void UpdateData(SimulationManager.UpdateMode mode);

	void LateUpdateData(SimulationManager.UpdateMode mode);

	void GetData(FastList<IDataContainer> data);
}
