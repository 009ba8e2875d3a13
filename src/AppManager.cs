using UnityEngine;

/// <summary>
/// AppManager는 앱 전역 성능 설정을 담당합니다.
/// 주요 책임:
/// - 시작 시 VSync를 끄고 목표 프레임 레이트를 적용합니다.
/// - 백그라운드 실행 여부를 설정합니다.
/// </summary>
public class AppManager : MonoBehaviour
{
    [Header("Performance")]
    [SerializeField] private int targetFrameRate = 60;
    [SerializeField] private bool runInBackground = true;

    private void Awake()
    {
        ApplyPerformanceSettings();
    }

    private void ApplyPerformanceSettings()
    {
        // VSync is switched off first, because while it is on Unity ignores targetFrameRate.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = targetFrameRate;
        // When true, the app keeps updating after the window loses focus.
        Application.runInBackground = runInBackground;
    }
}
