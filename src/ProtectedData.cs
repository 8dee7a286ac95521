/*
 * Exposes three inspector-set strings through static getters that read one scene instance. Awake
 * keeps the first instance; any later one logs an error and is not stored.
 */
using UnityEngine;

public class ProtectedData : MonoBehaviour {
  private static ProtectedData instance;

  [SerializeField]
  private string userdataXorKey;
  [SerializeField]
  private string webserverCheckURL;
  [SerializeField]
  private string webserverConfirmURL;

  private void Awake() {
    if (instance == null) {
      instance = this;
      return;
    }
    Debug.LogError("ProtectedData already has an instance");
  }

  public static string GetUserdataXorKey() {
    return instance.userdataXorKey;
  }

  public static string GetWebserverCheckURL() {
    return instance.webserverCheckURL;
  }

  public static string GetWebserverConfirmURL() {
    return instance.webserverConfirmURL;
  }
}
