/*
 * Turns a newly started ball into the next drawn number. Start looks up the ball, card, win and
 * called-ball managers. It then takes the front ball string from BallManager, records it on the
 * called-ball panel and the cards, and removes it from the draw list. Finally it awards one
 * experience point and shows the number on this ball's text and sprite.
 */
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;

public class Balls : MonoBehaviour
{   
    // Start is called before the first frame update.
    void Start()
    {
        ballManager = GameObject.FindObjectOfType<BallManager>();
        
        if (!ballManager)
            Debug.LogError(gameObject + " couldn't find BallManager");

        cardManager = GameObject.FindObjectOfType<CardManager>();

        if (!cardManager)
            Debug.LogError(gameObject + " couldn't find CardManager");

        winManager = GameObject.FindObjectOfType<WinManager>();

        if (!winManager)
            Debug.LogError(gameObject + " couldn't find WinManager");

        calledBallManager = GameObject.FindObjectOfType<CalledBallManager>();

        if (!calledBallManager)
            Debug.LogError(gameObject + " couldn't find CalledBallManager");

        setBallNumberText();
    }

    private void setBallNumberText()
    {
        // A ball string is a letter followed by its number, so "G52" gives ballLetter 'G' and
        // ballNumString "52". The string must be non-empty for the index and Substring to work.
        string ballNumber = ballManager.getNextBall();
        char ballLetter = ballNumber[0];
        string ballNumString = ballNumber.Substring(1);

        calledBallManager.UpdateCalledBalls(ballNumString);

        cardManager.BlockCardNumber(ballLetter, ballNumString); //Turn blue all matching card number texts.

        // Removal must follow the read so that the next ball to start gets the following string at
        // index 0. Every entry equal to this string is dropped, and the array shrinks.
        ballManager.removeCalledBall(ballNumber);

        winManager.AddExperience(1);

        ballNumberText.text = ballNumString;

        switch(ballLetter)
        {
            case 'B':
                gameObject.GetComponent<Image>().sprite = bSprite;
                break;
            case 'I':
                gameObject.GetComponent<Image>().sprite = iSprite;
                break;
            case 'N':
                gameObject.GetComponent<Image>().sprite = nSprite;
                break;
            case 'G':
                gameObject.GetComponent<Image>().sprite = gSprite;
                break;
            case 'O':
                gameObject.GetComponent<Image>().sprite = oSprite;
                break;
        }
    }

    [SerializeField] Text ballNumberText;
    [SerializeField] Sprite bSprite;
    [SerializeField] Sprite iSprite;
    [SerializeField] Sprite nSprite;
    [SerializeField] Sprite gSprite;
    [SerializeField] Sprite oSprite;
    BallManager ballManager;
    CardManager cardManager;
    WinManager winManager;
    CalledBallManager calledBallManager;
}
