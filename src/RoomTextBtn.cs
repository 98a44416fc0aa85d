using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RoomTextBtn : MonoBehaviour
{
    Button btn;
    public string ipServer;
    bool matching;

    private void Awake()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(OnJoinRoomClick);
    }

    /// <summary>
    /// With an IP, join that host. Without one, while the room panel is open, retry every 0.5 s
    /// until Des supplies one, with one retry loop however often it is clicked.
    /// </summary>
    void OnJoinRoomClick()
    {
        if (!string.IsNullOrEmpty(ipServer))
        {
            MyNetwork.instance.SetupClient(ipServer);
        }
        else if (!matching && MenuPanel.instance.roomPanel.gameObject.activeSelf)
        {
            matching = true;
            StartCoroutine(MatchServer());
        }
    }

    public void Des(string ip, string Name, string str)
    {
        Text text = GetComponent<Text>();
        text.text = Name + " " + str;
        ipServer = ip;
    }
    IEnumerator MatchServer()
    {
        yield return new WaitForSeconds(0.5f);
        matching = false;
        OnJoinRoomClick();
    }
}
