using UnityEngine;

// Something a character can pick up or interact with; kept in CharacterInteractionManager.allObjects
public interface IReceivableObject
{
    bool CanBeReceived();
    IReceivableObjectType GetReceivableObjectType();
    Vector3 GetPosition();
    GameObject GetGameObject();
    void Register();
    void Unregister();
    bool CanGetAmmoFrom();
    Tuple<BulletDatabase.Caliber, int> GetAmmo();
    bool IsRaycastOnly();
}
