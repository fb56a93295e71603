using UnityEngine;

namespace AlvoLio.UI
{
    public class LANRIRIA_BarHandler : MonoBehaviour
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
}
