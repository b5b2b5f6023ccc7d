using UnityEngine;

public class ModelViewer : MonoBehaviour {

    /// <summary>
    /// Слайдеры для управления камерой
    /// </summary>
    public UnityEngine.UI.Slider Slider_Control;
    /// <summary>
    /// Оси вращения для поля
    /// </summary>
    public UnityEngine.UI.Slider Slider_Control_z;
    /// <summary>
    /// Dropdown для выбора режима камеры
    /// </summary>
    public UnityEngine.UI.Dropdown Dropdown_Control;
    /// <summary>
    /// Центр вращения камеры
    /// </summary>
    public Vector3 center;

    //  Значения вращения камеры
    private float angle_horizontal;
    private float angle_vertical;
    //  Кватернион поворота
    private Quaternion mRotation;
    //  Точка, в которую мы тыкаем мышью
    private Vector3 mScreenPoint;
    //  Смещение камеры
    private Vector3 mOffset;

    //  Значение Dropdown
    enum AxisType {
        X = 0,
        Y = 1,
        Z = 2,
        Re_X=3,
        Re_Y = 4,
        Re_Z=5
    };
    enum MouseButton
    {
        MouseButton_Left = 0,
        MouseButton_Right = 1,
        MouseButton_Midle = 2
    };

    private AxisType rotation_axis;

    /// <summary>
    /// Верхняя плоскость фоновая
    /// </summary>
    public GameObject planeTop;
    /// <summary>
    /// Нижняя плоскость фоновая
    /// </summary>
    public GameObject planeDown;




    /// <summary>
    /// Дистанция от центра камеры до объекта
    /// </summary>
	public float Distance = 5f;
    /// <summary>
    /// Скорость вращения по оси X
    /// </summary>
    private float SpeedX = 240f;
    /// <summary>
    /// Скорость вращения по оси Y
    /// </summary>
    private float SpeedY = 120f;
    /// <summary>
    /// Ограничение на меньший угол наклона камеры
    /// </summary>
    private float MinLimitY = -180f;
    /// <summary>
    /// Ограничение на больший угол наклона камеры
    /// </summary>
    private float MaxLimitY = 180f;

    /// <summary>
    /// Максимальная дистанция от объекта до камеры
    /// </summary>
    private float MaxDistance = 10f;
    /// <summary>
    /// Минимальная дистанция от объекта до камеры
    /// </summary>
    private float MinDistance = 1.5f;
    /// <summary>
    /// Скорость приближения
    /// </summary>
    private float ZoomSpeed = 2f;

    //  Нужно-ли нам небольшое плавное покачивание при вращении камеры
    /// <summary>
    /// Есть ли плавность
    /// </summary>
    public bool isNeedDamping = true;
    /// <summary>
    /// Скорость покачивания
    /// </summary>
    public float Damping = 10f;

    /// <summary>
    /// Скорость перемещения
    /// </summary>
    private float MoveSpeed = 5f;


    // Use this for initialization
    void Start () {
        // Listeners are added before the dropdown is set, so setting value below may already call
        // Action_ChangeAxis. rotation_axis is then set to X explicitly either way.
        Slider_Control.onValueChanged.AddListener(Action_SlideControl);
        Dropdown_Control.onValueChanged.AddListener((int a)=>
                                                    {
            Action_ChangeAxis(Dropdown_Control);
                                                    }
      );
        Dropdown_Control.value = 0;
        rotation_axis = AxisType.X;
        // eulerAngles are in the 0-360 range, so the starting angle is never negative.
        angle_horizontal =  GetAngle(rotation_axis) ;
        // This replaces any center set in the Inspector.
        center = new Vector3(0, 0, 1000);
    }
	
	void LateUpdate () {
        // Отсюда начинается управление камерой
        if (Input.GetMouseButton((int)MouseButton.MouseButton_Right))
        {
            //  Сначала поворот
            RotationCamera();

        }

        if (Input.GetMouseButton((int)MouseButton.MouseButton_Midle))
        {
            //  Тут движение в сторону
            center += transform.rotation * Vector3.right * Input.GetAxis("Mouse X");
        }
        // Потом зум
        Distance -= Input.GetAxis("Mouse ScrollWheel") * ZoomSpeed;
        // Distance stays within 1.5-10. Scrolling by 0.1 with ZoomSpeed 2 changes it by 0.2;
        // scrolling up moves the camera closer.
        Distance = Mathf.Clamp(Distance, MinDistance, MaxDistance);
        // Потом учитывая центр
        Vector3 target = (mRotation * GetCenter(rotation_axis,Distance)) + center;

        if (isNeedDamping)
        {
            //  Если есть покачивание, то делаем чтоб камера подтягивалась
            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * Damping);
            //  Делаем плавный поворот
            transform.rotation = Quaternion.Lerp(transform.rotation, mRotation, Time.deltaTime * Damping);
        }
        else
        {
            transform.position = target;
        }
    }

    private void RotationCamera()
    {
        //  Увеличиваем значения от вводимых значений мыши
        angle_horizontal += Input.GetAxis("Mouse X") * SpeedX * 0.02f;

        // Only angle_horizontal feeds the rotation; the chosen axis fixes the other two Euler
        // angles.
        mRotation = GetRoation(rotation_axis,angle_horizontal);


        // With damping, LateUpdate turns the camera a step toward mRotation each frame.
        if (!isNeedDamping)
        {
            transform.rotation = mRotation;
        }
    }

    /// <summary>
    /// Only one turn is removed before clamping. Example: 370 becomes 10, and 200 with limits ±180
    /// becomes 180.
    /// </summary>
    private float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }


    /// <summary>
    /// Takes effect on the next LateUpdate. The background planes only pick up the new center when
    /// VisualizeBackground is called again.
    /// </summary>
    public void ResetCenter(Vector3 c)
    {
        center = c;

       

    }

    public void InitCamera()
    {     
        angle_horizontal += 0 * SpeedX * 0.02f;

        mRotation = GetRoation(rotation_axis, angle_horizontal);
        // Rotation is applied at once with no damping, although the position below may still lerp.
        transform.rotation = mRotation;

        // Потом зум
        Distance -= Input.GetAxis("Mouse ScrollWheel") * ZoomSpeed;
        Distance = Mathf.Clamp(Distance, MinDistance, MaxDistance);
        // Потом учитывая центр
        Vector3 target = (mRotation * GetCenter(rotation_axis, Distance)) + center;

        if (isNeedDamping)
        {
            //  Если есть покачивание, то делаем чтоб камера подтягивалась
            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * Damping);
        }
        else
        {
            transform.position = target;
        }
    }

    /// <summary>
    /// Выбор оси для камеры
    /// </summary>
    /// <param name="dp"></param>
    void Action_ChangeAxis(UnityEngine.UI.Dropdown dp)
    {
        // The int is cast straight to AxisType, so dropdown option order must match the enum
        // values.
        rotation_axis = (AxisType)(dp.value);
    }
    //  Изменение слайда
    void Action_SlideControl(float f)
    {
        // The slider sets the angle absolutely, replacing what the mouse has accumulated.
        // RotationCamera still adds this frame's Mouse X movement on top.
        angle_horizontal = f;
        RotationCamera();
    }
     
     float GetAngle(AxisType at)
    {
        switch (at)
        {
            case AxisType.X:return transform.eulerAngles.x;
            case AxisType.Y: return transform.eulerAngles.y;
            case AxisType.Z: return transform.eulerAngles.z;
            case AxisType.Re_X: return transform.eulerAngles.x;
            case AxisType.Re_Y: return transform.eulerAngles.y;
            case AxisType.Re_Z: return transform.eulerAngles.z;
        }
        return 0;
    }

    /// <summary>
    /// Выбор оси в ращения
    /// </summary>
    /// <param name="at"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    Quaternion GetRoation(AxisType at,float angle)
    {
        // Re_X and Re_Z mirror X and Z by flipping the roll from 90 to -90, Re_Y mirrors Y by
        // flipping it from 180 to 0.
        switch (at)
        {
            case AxisType.X:
                return Quaternion.Euler(angle  , -180, 90);
            case AxisType.Y:
                return Quaternion.Euler(0, angle, 180);
            case AxisType.Z:
                return Quaternion.Euler(angle, 90, 90);
            case AxisType.Re_X:
                return Quaternion.Euler(angle, -180, -90);
            case AxisType.Re_Y:
                return Quaternion.Euler(0, angle, 0);
            case AxisType.Re_Z:
                return Quaternion.Euler(angle, 90, -90);
        }
        // Dropdown values outside 0-5 land here with identity rotation, and GetCenter returns
        // zero, so the camera moves onto center.
        return Quaternion.identity;
    }

    /// <summary>
    /// Выбор размера сдвига камеры
    /// </summary>
    /// <param name="at"></param>
    /// <param name="dist"></param>
    /// <returns></returns>
    Vector3 GetCenter(AxisType at, float dist)
    {
        switch (at)
        {
            case AxisType.X:
                return new Vector3(0, 0, -dist);
            case AxisType.Y:
                return new Vector3(0, 0, -dist);
            case AxisType.Z:
                return new Vector3(0, 0, -dist);
            case AxisType.Re_X:
                return new Vector3(0, 0, -dist);
            case AxisType.Re_Y:
                return new Vector3(0, 0, -dist);
            case AxisType.Re_Z:
                return new Vector3(0, 0, -dist);
        }
        return new Vector3(0,0,0);
    }




    /// <summary>
    /// Ставит фоновую плоскую поверхность на ось
    /// </summary>
    /// <param name="backgroundV"></param>
    /// <param name="backgroundAxis"></param>
    public void VisualizeBackground(float backgroundV, int backgroundAxis)
    {
        // Cases 0-2 show only planeTop and 3-5 only planeDown; 6-8 show both, mirrored at
        // +backgroundV and -backgroundV. Any other value leaves both planes as they are.
        switch (backgroundAxis)
        {
            // Верхняя плоскость
            case 0:
                planeTop.SetActive(true);
                planeTop.transform.localRotation = Quaternion.Euler(0, 0, 90);
                // Scale drops center's component on the chosen axis, so backgroundV is a world
                // coordinate, not an offset from center. Example: center (0,0,1000), backgroundV 3
                // gives (3,0,1000); case 3 gives (-3,0,1000).
                planeTop.transform.position = Vector3.Scale(center, new Vector3(0, 1, 1)) + new Vector3(backgroundV, 0, 0);
                planeDown.SetActive(false);
                break;
            case 1:
                planeTop.transform.localRotation = Quaternion.Euler(0, 0, 0);
                planeTop.SetActive(true);
                planeTop.transform.position = Vector3.Scale(center, new Vector3(1, 0, 1)) + new Vector3(0, backgroundV, 0);
                planeDown.SetActive(false);
                break;
            case 2:
                planeTop.transform.localRotation = Quaternion.Euler(90, 0, 0);
                planeTop.SetActive(true);
                planeTop.transform.position = Vector3.Scale(center, new Vector3(1, 1, 0)) + new Vector3(0, 0, backgroundV);
                planeDown.SetActive(false);
                break;

            // Нижняя плоскость
            case 3:
                planeDown.transform.localRotation = Quaternion.Euler(0, 0, 90);
                planeDown.SetActive(true);
                planeDown.transform.position = Vector3.Scale(center, new Vector3(0, 1, 1)) + new Vector3(-backgroundV, 0, 0);
                planeTop.SetActive(false);
                break;
            case 4:
                planeDown.SetActive(true);
                planeDown.transform.localRotation = Quaternion.Euler(0, 0, 0);
                planeDown.transform.position = Vector3.Scale(center, new Vector3(1, 0, 1)) + new Vector3(0, -backgroundV, 0);
                planeTop.SetActive(false);
                break;
            case 5:
                planeDown.SetActive(true);
                planeDown.transform.localRotation = Quaternion.Euler(90, 0, 0);
                planeDown.transform.position = Vector3.Scale(center, new Vector3(1, 1, 0)) + new Vector3(0, 0, -backgroundV);
                planeTop.SetActive(false);
                break;

            // 3d
            case 6:
                planeTop.transform.localRotation = Quaternion.Euler(0, 0, 90);
                planeDown.transform.localRotation = Quaternion.Euler(0, 0, 90);
                planeTop.SetActive(true);
                planeDown.SetActive(true);
                planeTop.transform.position = Vector3.Scale(center, new Vector3(0, 1, 1)) + new Vector3(backgroundV, 0, 0);
                planeDown.transform.position = Vector3.Scale(center, new Vector3(0, 1, 1)) + new Vector3(-backgroundV, 0, 0);
                break;
            case 7:
                planeTop.transform.localRotation = Quaternion.Euler(0, 0, 0);
                planeDown.transform.localRotation = Quaternion.Euler(0, 0, 0);
                planeTop.SetActive(true);
                planeDown.SetActive(true);
                planeTop.transform.position = Vector3.Scale(center, new Vector3(1, 0, 1)) + new Vector3(0, backgroundV, 0);
                planeDown.transform.position = Vector3.Scale(center, new Vector3(1, 0, 1)) + new Vector3(0, -backgroundV, 0);
                break;
            case 8:
                planeTop.transform.localRotation = Quaternion.Euler(90, 0, 0);
                planeDown.transform.localRotation = Quaternion.Euler(90, 0, 0);
                planeTop.SetActive(true);
                planeDown.SetActive(true);
                planeTop.transform.position = Vector3.Scale(center, new Vector3(1, 1, 0)) + new Vector3(0, 0, backgroundV);
                planeDown.transform.position = Vector3.Scale(center, new Vector3(1, 1, 0)) + new Vector3(0, 0, -backgroundV);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Отключает фоновые поверхности
    /// </summary>
    public void DisableBackground()
    {
        planeTop.SetActive(false);
        planeDown.SetActive(false);
    }

}
