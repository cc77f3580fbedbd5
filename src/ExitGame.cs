/*
 * Quits the running application when QuitGame is called; the editor ignores Application.Quit.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExitGame : MonoBehaviour
{
    
    public void QuitGame()
    {
       
        Application.Quit();
       }
   }
