/*
 * Fills a box trigger with a grid of Gas children, tells actors inside that they are still in gas,
 * and turns explosion requests into one Explodes blast per physics step. Start sizes the collider
 * and builds the grid, and it adds BouncyDeadlyRegion to bouncy clouds. Setting the inspector flag
 * rebuilds the grid in Update. A burned-out gas calls RequestRespawn, which places an inactive
 * replacement at its spot, and Update reactivates all pending replacements when the shared
 * countdown runs out.
 */
using System.Collections.Generic;
using UnityEngine;


public class GasCloud : VALVAVELBehaviour
{
  public GameObject gasPrefab;
  public float wide = 4;
  public float high = 4;

  public int densityX = 2;
  public int densityY = 2;

  private int explosionRequests;

  public bool isBouncy;

  public float secondsToRespawn = 20;
  public bool dissipateOnExplosion;
  public bool recalculateDensityNow;

  private float _resurrectGasCountdown;
  private List<GameObject> _resurrectGasObjects = new List<GameObject>();

  private void Start() {
    (collider as BoxCollider).size = new Vector3(wide, high, 15);
    PopulateByDensity();
    if (isBouncy) {
      gameObject.AddComponent<BouncyDeadlyRegion>();
    }
  }

  private void PopulateByDensity() {
    // The existing gases are cleared first so that a rebuild does not stack a new grid on the old
    // one.
    var gases = GetComponentsInChildren<Gas>();
    foreach (var gas in gases) {
      Destroy(gas.gameObject);
    }
    float xWidth = wide / (float)densityX;
    float yWidth = high / (float)densityY;
    for (int i = 0 ; i < densityX ; ++i) {
      for (int j = 0 ; j < densityY ; ++j) {
        var gas = SpawnGas();
        // Each gas sits at the centre of its cell, with the grid centred on the cloud. With wide 4
        // and densityX 2, xWidth is 2 and the x positions are 0+1-2 = -1 and 2+1-2 = 1.
        gas.transform.localPosition = new Vector3(i * xWidth + xWidth / 2f - wide / 2f, j * yWidth + yWidth / 2f - high / 2f, 0);
      }
    }
  }

  private void Update() {
    if (recalculateDensityNow) {
      PopulateByDensity();
      recalculateDensityNow = false;
    }

    // Every resurrected gas waits for the one countdown, which each new request restarts; all of
    // them are reactivated once it crosses zero.
    if (_resurrectGasCountdown <= 0) return;
    _resurrectGasCountdown -= Time.deltaTime;
    if (_resurrectGasCountdown > 0) return;
    foreach (var o in _resurrectGasObjects) NGUITools.SetActive(o, true);
    _resurrectGasObjects.Clear();
  }

  public void RequestExplosion() {
    if (isBouncy) return;
    ++explosionRequests;
  }

  private GameObject SpawnGas() {
    var o = (GameObject)Instantiate(gasPrefab);
    o.transform.parent = transform;
    o.GetComponent<Gas>().SetParent(this);
    return o;
  }

  public void RequestRespawn(Gas allGone) {
    var o = SpawnGas();
    o.transform.localPosition = allGone.transform.localPosition;
    NGUITools.SetActive(o, false);
    // The countdown restarts here, so a late request also delays every replacement queued earlier.
    _resurrectGasCountdown = secondsToRespawn;
    _resurrectGasObjects.Add(o);
    // The burned-out gas is removed after half of the replacement's Combustable.secondsToSpread.
    Destroy(allGone.gameObject, o.GetComponent<Combustable>().secondsToSpread / 2f);
  }

  private void FixedUpdate()
  {
    // Requests gathered since the last step merge into one blast of 10 force per request, so three
    // requests give 30. Bouncy clouds never explode here, and RequestExplosion ignores them as
    // well.
    if (!(explosionRequests == 0 || isBouncy)) {
      var ex = this.EnsureComponent<Explodes>();
      ex.ExplosionForce = 10f * explosionRequests;
      ex.Explode(false);
      explosionRequests = 0;
      if (dissipateOnExplosion) {
        Destroy(gameObject);
      }
    }
  }

  private void OnTriggerStay(Collider c) {
    c.gameObject.IfComponent<Actor>(a => a.NotifyStillInGas());
  }

  protected override void OnDrawGizmos() {
    Gizmos.color = Color.green;
    Gizmos.DrawWireCube(transform.position, new Vector3(wide, high, 3));
  }
}
