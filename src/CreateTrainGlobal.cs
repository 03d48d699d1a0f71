/*
 * Builds trains from prefab arrays picked by an art variety: a base object carrying a
 * TrainController, and under it a chain of pieces, each parented to the one before. GetNewTrain
 * creates a fresh train and records its carriage counts and type on the controller.
 * ModifyTrainLength tears down and rebuilds the pieces of an existing train, using the variety the
 * controller stored. During the rebuild the controller is paused and the train is moved to the
 * origin. The main camera is detached so it survives, then reattached afterwards, and the
 * selectable object is handed back to the controller.
 */
using UnityEngine;

public class CreateTrainGlobal : MonoBehaviour
{



    /// <summary>
    /// A variety index picks one entry from this array and from each of the three variation arrays,
    /// so every one of them needs at least variety + 1 entries.
    /// </summary>
    public GameObject[] TrainBaseObjects;
    public GameObject[] TrainStartVariations;
    public GameObject[] TrainMidVariations;
    public GameObject[] TrainEndVariations;
    public GameObject BoneStartObject;
    public GameObject BoneEndObject;
    /// <summary>
    /// Spacing along z between pieces: piece n is placed at CarriageLength * n.
    /// </summary>
    public float CarriageLength = 20;

    public GameObject GetNewTrain(int variety, int length)
    {

        GameObject theTrain = Instantiate(TrainBaseObjects[variety], new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        TrainController trainController = theTrain.GetComponent<TrainController>();
        trainController.SetArtVariety(variety);
        theTrain.transform.position = new Vector3(0f, 0f, 0f);

        GameObject priorCarriage = null;
        GameObject bone = null;

        // Runs length + 1 times. Piece 0 is the front, piece length - 1 is the end vehicle, piece
        // length is the end bone, and all others are middle carriages. With length 3 and
        // CarriageLength 20, pieces sit at z 0, 20, 40 and 60 and are named Bone01 to Bone04. With
        // length 1, the piece-0 test is checked first, so no end vehicle is built.
        for (int piece = 0; piece <= length; piece++)
        {

            if (piece == 0)
            {
                bone = Instantiate(TrainStartVariations[variety], new Vector3(0, 0, 0), Quaternion.Euler(-90, 90, 0)) as GameObject;
                bone.name = "Bone0" + (piece + 1);


                GameObject startBone = Instantiate(BoneStartObject, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                bone.transform.parent = theTrain.transform;
                startBone.transform.parent = bone.transform;

            }
            else if (piece == (length - 1))//at the end, add final vehicle
            {
                bone = Instantiate(TrainEndVariations[variety], new Vector3(0, 0, CarriageLength * piece), Quaternion.Euler(-90, 90, 0)) as GameObject;
                bone.name = "Bone0" + (piece + 1);
                // Each later piece hangs under the previous one, so the train is one nested chain
                // rather than a row of siblings; priorCarriage is updated at the bottom of every
                // pass.
                bone.transform.parent = priorCarriage.transform;
            }
            else if (piece == length)
            {
                bone = Instantiate(BoneEndObject, new Vector3(0, 0, CarriageLength * piece), Quaternion.Euler(-90, 90, 0)) as GameObject;
                bone.name = "Bone0" + (piece + 1);
                bone.transform.parent = priorCarriage.transform;

            }
            else
            {
                bone = Instantiate(TrainMidVariations[variety], new Vector3(0, 0, CarriageLength * piece), Quaternion.Euler(-90, 90, 0)) as GameObject;
                bone.name = "Bone0" + (piece + 1);

                bone.transform.parent = priorCarriage.transform;

            }

            priorCarriage = bone;
        }

        // The current and total carriage counts both start at the requested length.
        trainController.setNumberCarriagesTotal(length);
        trainController.setNumberCarriagesCurrent(length);
        trainController.SetTrainType(variety);



        return theTrain;
    }

    //this performs a full reset of train pieces
    public void ModifyTrainLength(GameObject theTrain, int length)
    {

        TrainController trainController = theTrain.GetComponent<TrainController>();
        // Update stays paused while pieces are destroyed and rebuilt, and is resumed at the very
        // end.
        trainController.pauseUpdate();
        int variety = trainController.GetArtVariety();
        trainController.ResetSoundObject();
        GameObject priorCarriage = null;

        // With the train at the origin and unrotated, pieces instantiated at world z =
        // CarriageLength * piece line up with the train as they do in a fresh build.
        theTrain.transform.position = new Vector3(0, 0, 0);
        theTrain.transform.rotation = Quaternion.identity;

        //save camera
        GameObject theCamera = null;
        string cameraParentName = null;

        // Searches the train and all its descendants. The first component on an object named Main
        // Camera is taken, its parent's name is remembered, and the camera is detached so the
        // destroy loop below does not remove it.
        Component[] childrenoftrain = theTrain.GetComponentsInChildren<Component>();

        foreach (Component child in childrenoftrain)
        {
            if (child.name == "Main Camera")
            {
                theCamera = child.gameObject;

                if (child.transform.parent != null)
                {
                    cameraParentName = child.transform.parent.name;
                }

                theCamera.transform.parent = null;
                break;
            }

        }

        //destroy stuff

        // Backwards, since DestroyImmediate takes each child out of the list at once.
        for (int index = theTrain.transform.childCount - 1; index >= 0; index--)
        {
            Transform child = theTrain.transform.GetChild(index);
            if (child != theTrain.transform)
            {
                DestroyImmediate(child.gameObject);
            }
        }

        // create stuff
        GameObject bone = null;
        // Same construction as in GetNewTrain, with the variety read back from the controller.
        for (int piece = 0; piece <= length; piece++)
        {
            if (piece == 0)
            {
                //at the first position, add the front of train with linked body carriages
                bone = Instantiate(TrainStartVariations[variety], new Vector3(0, 0, 0), Quaternion.Euler(-90, 90, 0)) as GameObject;

                bone.name = "Bone0" + (piece + 1);

                GameObject startBone = Instantiate(BoneStartObject, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                bone.transform.parent = theTrain.transform;
                startBone.transform.parent = bone.transform;

            }
            else if (piece == (length - 1))  //at the end, add final vehicle
            {
                bone = Instantiate(TrainEndVariations[variety], new Vector3(0, 0, CarriageLength * piece), Quaternion.Euler(-90, 90, 0)) as GameObject;

                bone.name = "Bone0" + (piece + 1);

                bone.transform.parent = priorCarriage.transform;

            }
            else if (piece == length)
            {
                bone = Instantiate(BoneEndObject, new Vector3(0, 0, CarriageLength * piece), Quaternion.Euler(-90, 90, 0)) as GameObject;
                bone.name = "Bone0" + (piece + 1);

                bone.transform.parent = priorCarriage.transform;
            }
            else //add body carriages inbetween
            {
                bone = Instantiate(TrainMidVariations[variety], new Vector3(0, 0, CarriageLength * piece), Quaternion.Euler(-90, 90, 0)) as GameObject;
                bone.name = "Bone0" + (piece + 1);

                bone.transform.parent = priorCarriage.transform;

            }

            priorCarriage = bone;
        }

        // Nothing is reattached unless a camera with a parent was found before the teardown.
        if (theCamera != null && cameraParentName != null)
        {
            GameObject theSelObject = null;

            foreach (Component child in theTrain.GetComponentsInChildren<Component>())
            {
                // Matching is by name only and the loop does not stop, so if several rebuilt
                // objects share the saved parent name, the camera ends up under the last one
                // visited.
                if (child.name == cameraParentName)
                {
                    theCamera.transform.parent = child.gameObject.transform;
                }

                // If no object named SelectableObject exists, theSelObject stays null, the
                // controller's selectableObject is left unchanged, and ResetFollowCamera receives
                // null.
                if (child.name == "SelectableObject")
                {
                    theSelObject = child.gameObject;
                    trainController.selectableObject = theSelObject.GetComponent<SelectableObject>();
                }
            }

            theCamera.SendMessage("ResetFollowCamera", theSelObject);//needed since the train is destroyed and re-built. anything that is parented to the train gets destroyed

        }

       trainController.unpauseUpdate();
    }
}
