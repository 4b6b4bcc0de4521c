/*
 * Fades roofs out whenever they could hide the current player. Start wraps every "Roof"-tagged
 * object that has a MeshRenderer in a TransparentObject set to hide its renderers when nearly
 * clear. Each Update casts a ray from the camera toward the player and a 1-unit sphere upward from
 * the player. Any roof touched by either cast gets a target alpha of 0, every other roof gets 1,
 * and TransparentObject does the actual fading.
 */
using System.Collections.Generic;
using GameCore.Common.Game.Controller;
using UnityEngine;

public class CameraOpacity : MonoBehaviour
{
    /// <summary>
    /// Static hit buffers shared by all instances. Each NonAlloc cast writes at most 500 entries
    /// and returns how many it wrote, and the loops below read only that many.
    /// </summary>
    static RaycastHit[] _raycasts = new RaycastHit[500];
    static RaycastHit[] _raycastsSphere = new RaycastHit[500];

    [System.NonSerialized]
    public MoveController character;
    [System.NonSerialized]
    public Camera currentCamera;

    private TransparentObject _roof;

    List<TransparentObject> roofsList = new List<TransparentObject>();

    void Start()
    {
        currentCamera = LevelController.instance.cameraController.dynamicCamera;
        var roofs = GameObject.FindGameObjectsWithTag("Roof");
        for (var i = 0; i < roofs.Length; i++)
        {
            var rendererR = roofs[i].GetComponent<MeshRenderer>();
            if (rendererR == null) continue;
            var trO = roofs[i].AddComponent<TransparentObject>();
            trO.Init(rendererR);
            trO.disable = true;
            trO.targetAlpha = 1f;
            roofsList.Add(trO);
        }
    }

    void Update()
    {
        character = LevelController.instance.cameraController.currentPlayer;
        // The ray runs a fixed 50 units from the camera, so it can also touch colliders behind the
        // player.
        var hits = Physics.RaycastNonAlloc(currentCamera.transform.position, character.transform.position - currentCamera.transform.position, _raycasts, 50f);
        var hitsSphere = Physics.SphereCastNonAlloc(character.transform.position, 1f, Vector3.up, _raycastsSphere, 50f);
        bool needToTurnAlphaOn = false;
        for (int r = 0, l = roofsList.Count; r < l; r++) {
            _roof = roofsList[r];
            needToTurnAlphaOn = false;
            for (int i = 0, c = hits; i < c; i++)
            {
                // Matches on the collider's own GameObject, so only a collider on the roof object
                // itself counts; a collider on a child does not.
                if (_raycasts[i].collider.gameObject != _roof.gameObject) continue;
                needToTurnAlphaOn = true;
                break;
            }

            if (!needToTurnAlphaOn)
            {
                for (int i = 0, c = hitsSphere; i < c; i++)
                {
                    if (_raycastsSphere[i].collider.gameObject != _roof.gameObject) continue;
                    needToTurnAlphaOn = true;
                    break;
                }
            }

            _roof.targetAlpha = needToTurnAlphaOn ? 0 : 1;
        }
    }
}
