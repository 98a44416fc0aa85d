using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RoomTextBtn : MonoBehaviour
{
    Button btn;
    public string ipServer;

    private void Awake()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(OnJoinRoomClick);
    }

    /// <summary>
    /// With an IP, join that host. Without one, while the room panel is open, retry every 0.5 s
    /// until Des supplies one.
    /// </summary>
    void OnJoinRoomClick()
    {
        if (!string.IsNullOrEmpty(ipServer))
        {
            MyNetwork.instance.SetupClient(ipServer);
        }
        else if (MenuPanel.instance.roomPanel.gameObject.activeSelf)
        {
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
        OnJoinRoomClick();
    }
}
