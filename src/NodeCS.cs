/*
 * Marks one point of a path that can be selected and dragged: SetSelect(true) records where the
 * node sits, and SetNewPosition places it relative to that record.
 */
using UnityEngine;

public class NodeCS : MonoBehaviour {

	PathCS path;
	bool selected;
	Vector3 selectedPosition;

	// Use this for initialization
	void Start () {
	}

	public Vector3 SelectedPosition{
		set{ selectedPosition = value;}
	}

	public PathCS Path{
		get{ return path;}
	}

	/// <summary>
	/// Both links ask the owning path, so SetParetnt must be called first.
	/// </summary>
	public GameObject NextNode {
		get { return path.GetNextNode (gameObject);}
	}
	public GameObject PrevNode {
		get { return path.GetPrevNode (gameObject);}
	}

	public void SetParetnt(PathCS parentPath){
		path = parentPath;
	}

	public void SetSelect(bool arg)
	{
		selected = arg;
		if (selected) {
			selectedPosition =new Vector3( this.gameObject.transform.position.x,
				this.gameObject.transform.position.y,
				this.gameObject.transform.position.z);
		}
	}

	/// <summary>
	/// The offset is subtracted in x and y while z stays; e.g. recorded (5,2) with (1,1) gives
	/// (4,1).
	/// </summary>
	public void SetNewPosition(Vector3 position){
		this.gameObject.transform.position = new Vector3 (
			selectedPosition.x - position.x, 
			selectedPosition.y - position.y,
			selectedPosition.z);
	}

	public bool IsSelected {
		get{ return selected;}
	}
}
