// Stand-in for Unity 4's MonoBehaviour: Invoke timers and coroutines run by Engine. Written for this project.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() { Engine.CancelInvoke(this, null); }

        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Engine.Invoke(this, methodName, value, value != null) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: no method '" + methodName + "' on " + GetType().Name + ".");
                return null;
            }
            return Coroutine.Start(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) { Coroutine.Stop(this, methodName); }

        public void StopCoroutine(IEnumerator routine) { Coroutine.StopRoutine(this, routine); }
    }
}
