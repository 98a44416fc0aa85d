/*
 * Runs the local-network lobby. SendReceive's receive thread hands each newly heard host to
 * ServerInfo, which queues it in a locked list. SearchServer, invoked every second on the main
 * thread, turns each queued IP that has no button into a RoomTextBtn under the scroll content, and
 * roomDict keeps one button per IP. Creating a room saves the name, starts UDP broadcast, sets up
 * MyNetwork's server plus a local client, and animates the waiting dots. Leaving the panel clears
 * the rooms, stops both UDP threads and the polling, and saves the name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RoomPanel : MonoBehaviour
{
    struct Server
    {
        public string ip;
        public string hostName;
    }

    Button backBtn, createRoomBtn, searchRoomBtn;
    public InputField nameInput;
    Object roomText;
    /// <summary>
    /// The UDP receive thread writes this list through ServerInfo, and the main thread reads and
    /// clears it in SearchServer and InitRoom, so every access locks it.
    /// </summary>
    List<Server> servers = new List<Server>();
    /// <summary>
    /// Used only on the main thread. It maps each host IP to the button made for it, which is how
    /// SearchServer and InsRoomForServer avoid duplicate buttons.
    /// </summary>
    Dictionary<string, RoomTextBtn> roomDict = new Dictionary<string, RoomTextBtn>();
    GameObject waiting, point_L_1, point_L_2, point_L_3, point_R_1, point_R_2, point_R_3;
    Text nameText, hintText, searchText, createRoomText;
    CanvasGroup canvasGroup;
    Transform content;

    int waitIndex;

    void Awake()
    {
        roomText = Resources.Load("Prefab/roomTextBtn", typeof(GameObject));
        backBtn = transform.Find("backBtn").GetComponent<Button>();
        createRoomBtn = transform.Find("createRoomBtn").GetComponent<Button>();
        nameInput = transform.Find("nameInput").GetComponent<InputField>();
        nameText = transform.Find("nameText").GetComponent<Text>();
        hintText = transform.Find("hintText").GetComponent<Text>();
        createRoomText = createRoomBtn.transform.Find("Text").GetComponent<Text>();
        canvasGroup = GetComponent<CanvasGroup>();

        createRoomBtn.onClick.AddListener(OnCreateRoomClick);
        backBtn.onClick.AddListener(OnBackClick);

        searchRoomBtn = transform.Find("searchRoomBtn").GetComponent<Button>();
        searchRoomBtn.onClick.AddListener(OnSearchClick);
        searchText = searchRoomBtn.transform.Find("Text").GetComponent<Text>();

        content = transform.Find("scrollRect/content");
        waiting = transform.Find("waiting").gameObject;
        point_L_1 = waiting.transform.Find("point_L_1").gameObject;
        point_L_2 = waiting.transform.Find("point_L_2").gameObject;
        point_L_3 = waiting.transform.Find("point_L_3").gameObject;
        point_R_1 = waiting.transform.Find("point_R_1").gameObject;
        point_R_2 = waiting.transform.Find("point_R_2").gameObject;
        point_R_3 = waiting.transform.Find("point_R_3").gameObject;
    }


    private void OnEnable()
    {
        searchText.font = createRoomText.font = hintText.font = nameText.font = MenuPanel.instance.font;
        nameText.text = MenuPanel.instance.languageArray[2];
        hintText.text = MenuPanel.instance.languageArray[3];
        createRoomText.text = MenuPanel.instance.languageArray[4];
        searchText.text = MenuPanel.instance.languageArray[5];

        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, MenuPanel.tweenTime);
        // Restores the last name typed here. OnCreateRoomClick and OnDisable store it under the
        // same key.
        nameInput.text = PlayerPrefs.GetString("hostName");
        waiting.SetActive(false);

        createRoomBtn.gameObject.SetActive(true);
        searchRoomBtn.gameObject.SetActive(true);
        //计时器检测服务器存在的IP
        InvokeRepeating("SearchServer", 0.5f, 1f);
        //开启UDP接受
        SendReceive.instance.mb_StartRecvUdpData();
    }

    void OnCreateRoomClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");
        createRoomBtn.gameObject.SetActive(false);
        searchRoomBtn.gameObject.SetActive(false);
        point_L_1.SetActive(false);
        point_L_2.SetActive(false);
        point_L_3.SetActive(false);
        point_R_1.SetActive(false);
        point_R_2.SetActive(false);
        point_R_3.SetActive(false);
        waitIndex = 0;
        waiting.SetActive(true);
        StartCoroutine(WaitForClient());
        PlayerPrefs.SetString("hostName", nameInput.text);

        // Broadcasting starts before the server is set up. mb_StartRecvUdpData starts a thread
        // only while receiving is off, so the second call is skipped when OnEnable's receiver is
        // still running.
        SendReceive.instance.mb_StartSendUdpData();
        SendReceive.instance.mb_StartRecvUdpData();
        MyNetwork.instance.SetupServer();
        MyNetwork.instance.SetupClient(Network.player.ipAddress);
    }

    void OnSearchClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");
        // Clearing the seen-IP list lets already known hosts be reported again after their buttons
        // are dropped. Both clear under the receive thread's lock, so no room is heard in between.
        lock (MyNetwork.instance.IPserverList)
        {
            MyNetwork.instance.IPserverList.Clear();
            InitRoom();
        }
        // Stopping clears the flag and closes the socket first, so the start that follows is not
        // skipped and opens a fresh receive thread.
        SendReceive.instance.mb_StopRecvUdpData();
        SendReceive.instance.mb_StartRecvUdpData();
    }

    /// <summary>
    /// Called from the UDP receive thread, so it only queues the host. Creating the button is left
    /// to SearchServer on the main thread.
    /// </summary>
    public void ServerInfo(string serverIP, string serverName)
    {
        Server s;
        s.ip = serverIP;
        s.hostName = serverName;
        lock (servers)
        {
            servers.Add(s);
        }
    }

    void OnBackClick()
    {
        MusicManager.instance.PlayOneShot("clickBtn");
        HidePanel();
        InitRoom();
        MyNetwork.instance.CloseServer();
        MyNetwork.instance.CloseClient();
    }

    public void HidePanel()
    {
        canvasGroup.DOFade(0, MenuPanel.tweenTime).onComplete = () => { gameObject.SetActive(false); };
    }

    /// <summary>
    /// The servers list is not emptied here, so hosts already shown are met again on every pass and
    /// skipped by the roomDict check.
    /// </summary>
    void SearchServer()
    {
        lock (servers)
        {
            for (int i = 0; i < servers.Count; i++)
            {
                if (!roomDict.ContainsKey(servers[i].ip))
                {
                    RoomTextBtn temp = Instantiate(roomText as GameObject, content).GetComponent<RoomTextBtn>();
                    temp.Des(servers[i].ip, servers[i].hostName, " 的房间");
                    roomDict.Add(servers[i].ip, temp);
                }
            }
        }
    }

    /// <summary>
    /// Adds this device's own room under the name in the input field, unless a button for its IP
    /// already exists.
    /// </summary>
    public void InsRoomForServer()
    {
        if (!roomDict.ContainsKey(Network.player.ipAddress))
        {
            RoomTextBtn temp = Instantiate(roomText as GameObject, content).GetComponent<RoomTextBtn>();
            temp.Des(Network.player.ipAddress, nameInput.text, " 的房间");
            roomDict.Add(Network.player.ipAddress, temp);
        }
    }

    void InitRoom()
    {
        // Destroy takes effect at the end of the frame, so childCount stays the same while this
        // loop walks the indices.
        for (int i = 0; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        lock (servers)
        {
            servers.Clear();
        }
        roomDict.Clear();
    }

    /// <summary>
    /// Every 0.8 s one more pair of dots appears, and on the fourth tick all are hidden and the
    /// count restarts: one, two, three pairs lit, then none. The coroutine restarts itself and ends
    /// when this object is deactivated.
    /// </summary>
    IEnumerator WaitForClient()
    {
        yield return new WaitForSeconds(0.8f);
        waitIndex += 1;
        if (waitIndex == 1)
        {
            point_L_1.SetActive(true);
            point_R_1.SetActive(true);
        }
        else if (waitIndex == 2)
        {
            point_L_2.SetActive(true);
            point_R_2.SetActive(true);
        }
        else if (waitIndex == 3)
        {
            point_L_3.SetActive(true);
            point_R_3.SetActive(true);
        }
        else
        {
            point_L_1.SetActive(false);
            point_L_2.SetActive(false);
            point_L_3.SetActive(false);
            point_R_1.SetActive(false);
            point_R_2.SetActive(false);
            point_R_3.SetActive(false);
            waitIndex = 0;
        }
        StartCoroutine(WaitForClient());
    }

    /// <summary>
    /// HidePanel's deactivation also runs this, so leaving the panel by any path clears the rooms,
    /// stops both UDP threads and the SearchServer polling, and saves the name.
    /// </summary>
    private void OnDisable()
    {
        InitRoom();
        SendReceive.instance.mb_StopRecvUdpData();
        SendReceive.instance.mb_StopSendUdpData();
        CancelInvoke("SearchServer");
        PlayerPrefs.SetString("hostName", nameInput.text);
    }
}
