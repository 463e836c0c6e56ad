/*
 * Enables the button of the called-ball panel child named for a drawn number, such as "Called Ball
 * (12)".
 */
using UnityEngine;
using UnityEngine.UI;

public class CalledBallManager : MonoBehaviour
{
    [SerializeField] GameObject calledBallPanel;

    public void UpdateCalledBalls(string ballNumber)
    {
        string gameObjectName = "Called Ball (" + ballNumber + ")";

        calledBallPanel.transform.Find(gameObjectName).gameObject.GetComponent<Button>().interactable = true;
    }
}
