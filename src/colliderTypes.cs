/// <summary>
/// There is no member for "no hit", and a default field reads as cityCollider.
/// </summary>
public enum colliderTypes
{
    //市街地生成の建物にマウスが当たった
    cityCollider,

    //生産地にマウスが当たった
    ruralCollider,

    //道路にマウスが当たった
    roadCollider
,}
