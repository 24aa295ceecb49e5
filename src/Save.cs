/*
 * Captures the editor's whole scene as serializable snapshot classes and rebuilds the scene from
 * them, both for the in-memory undo history and for binary save files. CreateModelData reads the
 * live quads, modules, connectors, sphere settings, global style and animation steps into a
 * ModelData, and LoadModel clears the scene and recreates it from one. SaveUndo pushes snapshots
 * onto the undo list, and LoadUndo and LoadRedo move curUndoInd and reload the entry there. Files
 * wrap a ModelData together with camera state in a SaveData, and reading a file goes through
 * SaveDataBinder, which limits the types the formatter may create.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Linq;

[System.Serializable]
public class ModuleData
{
	/// <summary>
	/// World-space pose of the module, so a free module can be placed back without any parent quad.
	/// </summary>
	public Vector3Serializer pos;
	public QuaternionSerializer rot;
	public int kind;
	public int size;
	/// <summary>
	/// Style and lens state, put back through Save.ApplyModuleData after the module's Init.
	/// </summary>
	public ModuleStyleData moduleStyleData;

	public ModuleData(Module module)
    {
		pos = new Vector3Serializer(module.transform.position);
		rot = new QuaternionSerializer(module.transform.rotation);
		kind = module.Kind;
		size = module.Size;
		moduleStyleData = new ModuleStyleData(module);
	}
}

[System.Serializable]
public class ModuleStyleData
{
	public ModuleStyle style;
	public bool isLensOut;

	public ModuleStyleData(Module module)
	{
		style = new ModuleStyle(module.style);
		isLensOut = module.isOut;
	}
}

[System.Serializable]
public class ConData
{
	/// <summary>
	/// ApplyDataToConnector restores only the four flags and not this position; connectors are
	/// matched back by their slot in conData.
	/// </summary>
	public Vector3Serializer pos;
	public bool isStatel1;
	public bool isStatel2;
	public bool isStatelB1;
	public bool isStatelB2;

	public ConData(Connector con)
	{
		pos = new Vector3Serializer(con.transform.position);
		isStatel1 = con.isStatel1;
		isStatel2 = con.isStatel2;
		isStatelB1 = con.isStatelB1;
		isStatelB2 = con.isStatelB2;
	}
}

[System.Serializable]
public class StepData
{
	public float fade;
	public float hold;

	/// <summary>
	/// step must be a valid index into Anim.inst.steps; CreateModelData passes each index from 0 to
	/// Count-1.
	/// </summary>
	public StepData(int step)
	{
		fade = Anim.inst.steps[step].fade;
		hold = Anim.inst.steps[step].hold;
	}
}

[System.Serializable]
public class ModelData
{
	// quad model
	public bool isSphere; // uses quadData and moduleData if not
	public bool isMultiSize; // enough to store this on modelData level, sphere does not have local multisize setting
	public int size; // enough to store this on modelData level

	// sphere parameters
	public Vector3Serializer sphereSize;
	public Vector3Serializer pos; // sphere's center position
	public bool[] axesClosed;
	public bool oddShiftX;
	public bool oddShiftY;
	public bool oddShiftZ;
	public bool showHandles;

	// quad data
	public QuadData[] quadData;

	// module and connector data
	public ModuleData[] moduleData;
	public ModuleStyleData[] moduleStyleData; // sphere modules data, packed in hierarchy order
	public ConData[] conData;
	public ModuleStyle style;

	// animation data
	public StepData[] steps;
	/// <summary>
	/// Index of the step made current again on load, set only after every step has been re-added.
	/// </summary>
	public int curStep;
}

[System.Serializable]
public class SaveData
{
	public ModelData modelData;
	public float camDist;
	public float camAngleX;
	public float camAngleY;
	public Vector3Serializer camTargetPos;
	public Vector3Serializer camOffsetPos;
}

// restricts the types a save file may contain to the editor's own data types
public sealed class SaveDataBinder : SerializationBinder
{
	/// <summary>
	/// Resolves the type from the assembly and type names read from the stream, and throws
	/// SerializationException when it can't be resolved or IsAllowed refuses it, which aborts
	/// Deserialize.
	/// </summary>
	public override System.Type BindToType(string assemblyName, string typeName)
	{
		System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
		if (type == null || !IsAllowed(type))
			throw new SerializationException("Type not allowed in save file: " + typeName);
		return type;
	}

	/// <summary>
	/// Arrays are judged by their element type and List&lt;T&gt; by its type arguments,
	/// recursively; any other generic is refused. Example: ModuleData[] checks ModuleData, which
	/// lives in SaveData's assembly and passes; List&lt;string&gt; passes through string; a
	/// Dictionary is rejected. A non-generic type passes if it comes from the assembly of SaveData
	/// or of either serializer type, or is a primitive, an enum or string.
	/// </summary>
	private static bool IsAllowed(System.Type type)
	{
		if (type.IsArray)
			return IsAllowed(type.GetElementType());
		if (type.IsGenericType)
		{
			if (type.GetGenericTypeDefinition() != typeof(List<>))
				return false;
			foreach (System.Type arg in type.GetGenericArguments())
				if (!IsAllowed(arg))
					return false;
			return true;
		}
		if (type.Assembly == typeof(SaveData).Assembly
			|| type.Assembly == typeof(Vector3Serializer).Assembly
			|| type.Assembly == typeof(QuaternionSerializer).Assembly)
			return true;
		return type.IsPrimitive || type.IsEnum || type == typeof(string);
	}
}

public class Save : MonoBehaviour
{

	/// <summary>
	/// Single instance, set in Awake and reached by other components through Save.inst.
	/// </summary>
	public static Save inst;
	
	public ButtonWithText bUndo;
	public ButtonWithText bRedo;

	/// <summary>
	/// Snapshot history; entries after curUndoInd are redo states, which the next SaveUndo
	/// discards.
	/// </summary>
	public List<ModelData> undo;
	public int curUndoInd;

	private void Awake()
	{
		inst = this;
		undo = new List<ModelData>();
		bUndo.SetInteractable(false);
		bRedo.SetInteractable(false);
	}

	public ModelData CreateModelData()
    {
		ModelData modelData = new ModelData();

		modelData.size = Global.inst.Size;
		modelData.isMultiSize = Global.inst.isMultiSize;
		// Stays empty for quad models; only the sphere branch fills it, one entry per module in
		// Global.inst.modules order, and ApplyAllModuleData pairs the entries back by that index.
		modelData.moduleStyleData = new ModuleStyleData[0];

		if (Sphere.inst != null)
		{
			modelData.isSphere = true;
			modelData.sphereSize = new Vector3Serializer(Sphere.inst.size);
			modelData.pos = new Vector3Serializer(Sphere.inst.transform.position);
			modelData.axesClosed = new bool[6];
			modelData.oddShiftX = Sphere.inst.oddShiftX;
			modelData.oddShiftY = Sphere.inst.oddShiftY;
			modelData.oddShiftZ = Sphere.inst.oddShiftZ;
			modelData.showHandles = Sphere.inst.showHandles;
			// Sphere.inst.axesClosed must hold at least 6 flags; they are copied into the
			// snapshot's own array.
			System.Array.Copy(Sphere.inst.axesClosed, modelData.axesClosed, 6);
			modelData.moduleStyleData = new ModuleStyleData[Global.inst.modules.Count];
			for (int i = 0; i < modelData.moduleStyleData.Length; i++)
				modelData.moduleStyleData[i] = new ModuleStyleData(Global.inst.modules[i]);
		}

		// Ghost quads are left out. The sphere branch records quads here too, but LoadModel
		// rebuilds a sphere from its parameters and doesn't read quadData.
		List<Quad> qs = new List<Quad>();
		foreach (Quad quad in Global.inst.quads)
			if (!quad.IsGhost())
				qs.Add(quad);
		
		modelData.quadData = new QuadData[qs.Count];
		for (int i = 0; i < modelData.quadData.Length; i++)
		{
			Quad quad = qs[i];
			modelData.quadData[i] = new QuadData(quad);
		}

		// Only top-level, non-ghost modules are stored as free modules; modules with a Parent are
		// left to be rebuilt through the quad data.
		List<Module> moduleList = new List<Module>();
		foreach (Module module in Global.inst.modules)
		{
			if (module.Parent != null)
				continue;

			if (module.IsGhost)
				continue;

			moduleList.Add(module);
		}
		modelData.moduleData = new ModuleData[moduleList.Count];
		for (int i = 0; i < modelData.moduleData.Length; i++)
		{
			Module module = moduleList[i];
			modelData.moduleData[i] = new ModuleData(module);
		}

		modelData.conData = new ConData[Global.inst.modules.Count * 3]; // assuming there are always 3: con, con right and con left
		// Slots follow the position in Global.inst.modules, ghosts and parented modules included:
		// center at i*3, right at i*3+1 and left at i*3+2, so module 2's right connector sits at
		// index 7. A missing connector leaves its slot null.
		for (int i = 0; i < Global.inst.modules.Count; i++)
		{
			modelData.conData[i * 3] = null;
			modelData.conData[i * 3 + 1] = null;
			modelData.conData[i * 3 + 2] = null;

			Module module = Global.inst.modules[i];

			if (module.conCenter != null)
				modelData.conData[i * 3] = new ConData((Connector)module.conCenter);
			if (module.conRight != null)
				modelData.conData[i * 3 + 1] = new ConData((Connector)module.conRight);
			if (module.conLeft != null)
				modelData.conData[i * 3 + 2] = new ConData((Connector)module.conLeft);
		}

		modelData.style = new ModuleStyle(Global.inst.style);

		// One StepData per animation step, read by index, plus the current step.
		modelData.steps = new StepData[Anim.inst.steps.Count];
		for (int i = 0; i < Anim.inst.steps.Count; i++)
			modelData.steps[i] = new StepData(i);
		modelData.curStep = Anim.inst.CurStep;

		return modelData;
	}

	/// <summary>
	/// Rebuilds the scene in a fixed order: clear, global size and style, animation steps, UI
	/// selections, the structure, links, connector flags, and finally the refresh calls. Connector
	/// data comes last because it is matched by index in Global.inst.modules, which is complete
	/// only once every quad and free module exists.
	/// </summary>
	public void LoadModel(ModelData data)
    {
		Global.inst.Clear();

		Global.inst.Size = data.size;
		Global.inst.isMultiSize = data.isMultiSize;
		Global.inst.style.CopyFrom(data.style);

		Anim.inst.Clear();
		// Steps are re-added empty with AddStep(false) and then given the saved fade and hold, so
		// the step count matches the snapshot before CurStep is set.
		for (int i = 0; i < data.steps.Length; i++)
        {
			Anim.inst.AddStep(false);
			Anim.inst.steps[i].fade = data.steps[i].fade;
			Anim.inst.steps[i].hold = data.steps[i].hold;
        }
		Anim.inst.CurStep = data.curStep;

		// The texture and color selections are refreshed after the global style has been replaced.
		UI.inst.SelectCurTex();
		UI.inst.SelectCurColor();

		if (data.isSphere)
		{
			Sphere sphere = new GameObject().AddComponent<Sphere>();
			sphere.transform.position = data.pos.V3;
			System.Array.Copy(data.axesClosed, sphere.axesClosed, 6);
			sphere.oddShiftX = data.oddShiftX;
			sphere.oddShiftY = data.oddShiftY;
			sphere.oddShiftZ = data.oddShiftZ;
			sphere.SetShowHandles(data.showHandles);

			sphere.Clear(); // drops the quads and corners built for the default size
			sphere.SetSize(data.sphereSize.V3);

			// Styles are applied by index into Global.inst.modules once the sphere has been sized.
			ApplyAllModuleData(data);
			Global.inst.UpdateMultiSize();
		}
		else
		{
			// creating quads, if the loaded structure is not sphere
			for (int i = 0; i < data.quadData.Length; i++)
			{
				QuadData qData = data.quadData[i];
				
				Quad quad = GameObject.Instantiate(Global.inst.quadPrefab).GetComponent<Quad>();
				// The quad is initialised from the saved pose and kind, and its size, turn and
				// flip flags are set right after Init.
				quad.Init(qData.pos.V3, qData.rot.Q, qData.kind, false, false);
				quad.sizeX = qData.sizeX;
				quad.sizeY = qData.sizeY;
				quad.isMultiSize = qData.isMultiSize;
				// Clone gives the quad its own turn array, so turning the quad later doesn't alter
				// the snapshot still held in the undo list.
				quad.isTurn = (bool[])qData.isTurn.Clone();
				quad.isFlipped = qData.isFlipped;
				quad.isAlone = true; // sphere may be created later, so...

				// creating modules
				for (int j = 0; j < 4; j++)
                {
					if (qData.modulePresent[j])
					{
						quad.CreateModule(j, false);
						ApplyModuleData(qData.moduleStyleData[j], quad.modules[j]);
					}
				}

				quad.FindLinks();
			}

			// creating modules that are not in a quad
			for (int i = 0; i < data.moduleData.Length; i++)
            {
				GameObject moduleObj = GameObject.Instantiate(Global.inst.modulePrefab);
				Module module = moduleObj.GetComponent<Module>();
				module.transform.position = data.moduleData[i].pos.V3;
				module.transform.rotation = data.moduleData[i].rot.Q;
				// A null parent and index -1 create the module as free-standing; the saved size is
				// passed for both size arguments.
				module.Init(null, -1, data.moduleData[i].kind, data.moduleData[i].size, data.moduleData[i].size, false, false);
				ApplyModuleData(data.moduleData[i].moduleStyleData, module);
			}

			Global.inst.UpdateMultiSize();
		}

		// Links are found again across all quads, including the sphere's, now that every quad and
		// module exists.
		foreach (Quad quad in Global.inst.quads)
			quad.FindLinks();

		ApplyConnectorData(data);

		Global.inst.UpdateFloorColor();
		Global.inst.OnStructureChanged();
		Global.inst.UpdateArticles();

	}

	/// <summary>
	/// Restores only the animation steps of the current undo entry, without rebuilding the scene;
	/// undo must hold an entry at curUndoInd.
	/// </summary>
	public void ApplyCurrentAnimSteps()
    {
		ModelData modelData = undo[curUndoInd];
		Anim.inst.Clear();
		for (int i = 0; i < modelData.steps.Length; i++)
		{
			Anim.inst.AddStep(false);
			Anim.inst.steps[i].fade = modelData.steps[i].fade;
			Anim.inst.steps[i].hold = modelData.steps[i].hold;
		}
		Anim.inst.CurStep = modelData.curStep;
	}

	/// <summary>
	/// Pairs quadData[i] with Global.inst.quads[i] by position, so it relies on the live quad list
	/// holding at least as many quads, in the saved order; each quad gets its four turn flags back.
	/// </summary>
	public void ApplyCurrentTurnData()
	{
		ModelData modelData = undo[curUndoInd];
		for (int i = 0; i < modelData.quadData.Length; i++)
		{
			QuadData qData = modelData.quadData[i];
			for (int j = 0; j < 4; j++)
				Global.inst.quads[i].SetTurn(j, qData.isTurn[j]);
		}
	}

	public void ApplyModuleData(ModuleStyleData styleData, Module module)
    {
		module.style.CopyFrom(styleData.style);
		module.isOut = styleData.isLensOut;
		module.UpdateBody();
	}

	// new hierarchy order is determined by the order of Global.inst.modules, so modules would be swapped within quad with turn
	// due to turn on save/load and cause trouble, edge modules of turned quads have their modules applied in incorrect order
	// this method fixes the problem to a degree
	public void ApplyAllModuleData(ModelData data)
    {
		// neede to select the smallest of the two, since after we add new modules, count is different from save file
		for (int i = 0; i < Mathf.Min(Global.inst.modules.Count, data.moduleStyleData.Length); i++)
        {
			Global.inst.modules[i].style.CopyFrom(data.moduleStyleData[i].style);
			Global.inst.modules[i].isOut = data.moduleStyleData[i].isLensOut;
			Global.inst.modules[i].UpdateBody();
        }
    }

	/// <summary>
	/// A null slot means the module had no such connector when the snapshot was taken, so this
	/// connector keeps its current flags.
	/// </summary>
	public void ApplyDataToConnector(ConData conData, Connector con)
    {
		if (conData == null)
			return;

		con.isStatel1 = conData.isStatel1;
		con.isStatel2 = conData.isStatel2;
		con.isStatelB1 = conData.isStatelB1;
		con.isStatelB2 = conData.isStatelB2;
	}

	/// <summary>
	/// Walks the modules by index with the same i*3 layout as CreateModelData; data.conData needs
	/// three slots for each live module, which holds when the module list matches the snapshot.
	/// </summary>
	public void ApplyConnectorData(ModelData data)
    {
		for (int i = 0; i < Global.inst.modules.Count; i++)
		{
			Module module = Global.inst.modules[i];
			if (module.conCenter != null)
				ApplyDataToConnector(data.conData[i * 3], (Connector)module.conCenter);
			if (module.conRight != null)
				ApplyDataToConnector(data.conData[i * 3 + 1], (Connector)module.conRight);
			if (module.conLeft != null)
				ApplyDataToConnector(data.conData[i * 3 + 2], (Connector)module.conLeft);
		}
	}

	public void ApplyCurrentConnectorData()
    {
		ApplyConnectorData(undo[curUndoInd]);
	}

	public void ClearUndo()
	{
		undo.Clear();
		curUndoInd = 0;
		UpdateButtons();
	}

	/// <summary>
	/// Truncates any redo entries beyond curUndoInd before appending. Example: with 5 entries and
	/// curUndoInd 2, it drops indices 4 and 3, appends the new snapshot at index 3 and sets
	/// curUndoInd to 3.
	/// </summary>
	public void SaveUndo()
	{
		ModelData modelData = CreateModelData();

		while (curUndoInd < undo.Count - 1)
			undo.RemoveAt(undo.Count - 1);

		undo.Add(modelData);

		curUndoInd = undo.Count - 1;
		UpdateButtons();
	}

	/// <summary>
	/// Does nothing at index 0; otherwise it steps back one entry and reloads the whole scene from
	/// it, keeping the later entries for redo.
	/// </summary>
	public void LoadUndo()
	{
		if (curUndoInd < 1)
			return;
		curUndoInd--;

		LoadModel(undo[curUndoInd]);
		UpdateButtons();
	}

	public void LoadRedo()
	{
		if (curUndoInd >= undo.Count - 1)
			return;
		curUndoInd++;
		
		LoadModel(undo[curUndoInd]);
		UpdateButtons();
	}

	/// <summary>
	/// Undo is enabled when an older entry exists, and redo when a newer one does.
	/// </summary>
	public void UpdateButtons()
	{
		bUndo.SetInteractable(curUndoInd > 0);
		bRedo.SetInteractable(curUndoInd < undo.Count - 1);
	}

	public SaveData CreateSaveData()
    {
		return new SaveData()
		{
			camAngleX = CamControl.inst.angleX,
			camAngleY = CamControl.inst.angleY,
			camDist = CamControl.inst.distance,
			camTargetPos = new Vector3Serializer(CamControl.inst.targetPos),
			camOffsetPos = new Vector3Serializer(CamControl.inst.offsetPos),
			modelData = CreateModelData()
		};
    }

	/// <summary>
	/// The model is rebuilt before the camera fields are set; the VR rig is then placed at
	/// CamControl.CalcPos(true), facing the saved horizontal angle.
	/// </summary>
	public void LoadSaveData(SaveData saveData)
    {
		LoadModel(saveData.modelData);
		CamControl.inst.angleX = saveData.camAngleX;
		CamControl.inst.angleY = saveData.camAngleY;
		CamControl.inst.distance = saveData.camDist;
		CamControl.inst.targetPos = saveData.camTargetPos.V3;
		CamControl.inst.offsetPos = saveData.camOffsetPos.V3;

		VRControl.inst.transform.position = CamControl.inst.CalcPos(true);
		VRControl.inst.transform.eulerAngles = new Vector3(0, saveData.camAngleX, 0);
	}

	/// <summary>
	/// Writes camera and model state with BinaryFormatter; File.Create replaces an existing file at
	/// the path.
	/// </summary>
	public void SaveToFile(string path)
    {
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Create(path);
		bf.Serialize(file, CreateSaveData());
		file.Close();
	}

	public void LoadFromFile(string path)
    {
		BinaryFormatter bf = new BinaryFormatter();
		bf.Binder = new SaveDataBinder();
		SaveData saveData;
		using (FileStream file = File.Open(path, FileMode.Open))
			saveData = (SaveData)bf.Deserialize(file);

		LoadSaveData(saveData);
		// The loaded scene becomes the only undo entry, so undo starts disabled and can't step
		// back to the state from before the load.
		ClearUndo();
		SaveUndo();
	}
}
