using UnityEngine;
 
public class LockLayer : MonoBehaviour 
{ 
    public string _layerName = "Pickable";
 
    private int _layer ;
 
    // Use this for initialization 
    void Start () 
    { 
        _layer = LayerMask.NameToLayer(_layerName); 
    } 
   
    // Update is called once per frame 
    void Update () 
    { 
        // Checked every frame, so any other change to this object's layer gets reverted.
        if (gameObject.layer != _layer) 
        { 
            gameObject.layer = _layer; 
        } 
    } 
}
