/*
 * An empty MonoBehaviour with no-op Start and Update methods.
 */
using UnityEngine;
using Vectrosity;

public class MeshController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
