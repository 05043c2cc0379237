/*
 * Steps a collision counter for the attached object and, on the third collision while it is at or
 * below water level, spawns a splash at the contact point and resets.
 */
using UnityEngine;

namespace soldavex.ValheimMods
{
    public class FishCollision : MonoBehaviour
    {
        private static Logging mLog = Logging.GetLogger();
        private GameObject fgo;
        /// <summary>
        /// 0 idles; the public setter must put it at 1, then each collision steps 1 to 2 to 3.
        /// </summary>
        public int ActiveState { get; set; }

        public void Awake()
        {
            fgo = this.gameObject;
            ActiveState = 0;
        }

        public void OnCollisionEnter(Collision collision)
        {
            float waterStartLevel = ZoneSystem.instance.m_waterLevel;
            // Zero or more means at or under the surface, e.g. water 30 and y 29.5 give 0.5.
            float fishLevel = waterStartLevel - fgo.transform.position.y;

            if (ActiveState == 1)
                ActiveState += 1;
            else if (ActiveState == 2)
            {
                if (collision.contactCount > 0)
                    mLog.Trace(string.Format("Fish collided going up {0} point {1} !!!!!!!", fgo.transform.rotation.x, collision.GetContact(0).point.y));
                ActiveState += 1;
            }
            else if (ActiveState == 3)
            {
                // Above water the state stays at 3, so later collisions are checked again.
                if (fishLevel >= 0)
                {
                    // Guards the contact reads for the trace and the splash position.
                    if (collision.contactCount > 0)
                    {
                        mLog.Trace(string.Format("Fish collided going down {0} point {1} !!!!!!!", fgo.transform.rotation.x, collision.GetContact(0).point.y));
                        Vector3 point = collision.GetContact(0).point;
                        GameObject.Instantiate(ReelySpecTackleLure.splashPrefab, point, Quaternion.identity);
                    }
                    ActiveState = 0;
                }
            }
            else
            {
                ActiveState = 0;
            }
        }
    }
}
