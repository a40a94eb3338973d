/*
 * Chain stores a direction, pole and length, with WithPole setting the pole and returning the
 * struct; on Start, a test component binds its receiver's retargeter to the Animator, then starts
 * its server.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;

public struct Chain {
    public Vector3 direction;
    public Vector3 pole;
    public float len;

    public Chain WithPole(Vector3 pole) {
        this.pole = pole;
        return this;
    }
}

public class RPLinkTest : MonoBehaviour {
    public Warudo.Plugins.LannoTix.RPLinkReceiver receiver;

    void Start() {
        receiver = GetComponent<Warudo.Plugins.LannoTix.RPLinkReceiver>();
        receiver.retargeter.Setup(GetComponent<Animator>());
        receiver.StartServer("rplink://127.0.0.1:21212/Actor_1");
    }

    void Update() {

    }
}
