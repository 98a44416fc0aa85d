/*
 * Splash screen that fades in the logo images, shakes them in an endless loop and loads the target
 * scene in the background. Start begins the fade, the shake coroutine and the async load. Update
 * waits for the load and a 2-second minimum. ChangeScene then stops the shakes, pulls the images
 * into three groups at indices 0, 3 and 6, and releases scene activation when the last move
 * completes. img_ShakeArr is set in the Inspector and must hold at least nine images.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LogoUI : MonoBehaviour {
    Tweener[] tweenerArr=new Tweener[9];    //接收抖动动画的数组
    AsyncOperation asyncOperation;
    public string TargetSceneName="Game";
    [SerializeField]//在面板中显示私有变量
    Image[] img_ShakeArr;

    float time;

	void Start () {
		for(int i=0;i<img_ShakeArr.Length;i++)//将小圆圈逐渐显示
        {
            img_ShakeArr[i].DOFade(1, 0.4f);
        }
        StartCoroutine(Shake());
        asyncOperation = SceneManager.LoadSceneAsync(TargetSceneName);//预加载场景，设置为不允许跳转（需要手动跳转）
        // Activation is held so the scene loads in the background until ChangeScene releases it.
        asyncOperation.allowSceneActivation = false;
    }

    private void Update()
    {
        time += Time.deltaTime;
        // While activation is held, progress stops at 0.9, so this checks that loading is done and
        // at least 2 seconds have passed.
        if (asyncOperation.progress>=0.9f&&time>=2)
            ChangeScene();
    }

    IEnumerator Shake()//开启动画
    {
        while (true)
        {
            for (int i = 0; i < img_ShakeArr.Length; i++)
            {
                tweenerArr[i]=img_ShakeArr[i].transform.DOShakePosition(0.3f, 1, 10, 90f, false, true);     //让小图抖动
            }
            yield return new WaitForSeconds(0.3f);                                                         //等待一个动画结束后再开始抖动一次

        }
        
    }

    void ChangeScene()
    {
        for(int i=0;i<tweenerArr.Length;i++)//将抖动的动画关闭，否则位置不会固定
        {
             // Kill(false) stops each shake where it is without completing it, so the moves below
             // start from the current positions.
             tweenerArr[i].Kill(false);
        }

        img_ShakeArr[1].transform.DOMove(img_ShakeArr[0].transform.position, 0.5f, false);      //index=1 的图移到 index=0 的位置
        img_ShakeArr[2].transform.DOMove(img_ShakeArr[0].transform.position, 0.5f, false);      //index=2 移到 index=0

        img_ShakeArr[4].transform.DOMove(img_ShakeArr[3].transform.position, 0.5f, false);      //index=4 移到 index=3
        img_ShakeArr[5].transform.DOMove(img_ShakeArr[3].transform.position, 0.5f, false);      //index=5 移到 index=3

        img_ShakeArr[7].transform.DOMove(img_ShakeArr[6].transform.position, 0.5f, false);      //index=7、8 移到 index=6，结束后跳转场景
        img_ShakeArr[8].transform.DOMove(img_ShakeArr[6].transform.position, 0.5f, false).onComplete = ()=>
        {
            asyncOperation.allowSceneActivation = true;
        };
    }
}
