 /*
  * Component with empty Start and Update methods; it has no behaviour.
  */
 using NORDEVEX.UI;
 using UnityEngine;
 using UnityEngine.UI;
 using VContainer;

 using NORDEVEX;
public class UIShowArmoryTable : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }
}
