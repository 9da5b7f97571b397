/*
 * Resource keys for the default scene, each constant equal to its own name: one for the
 * user-not-found message, and the rest for the tester's name, phone, card ID, birth date, address,
 * and gender with its two values.
 */
namespace CYTELOR.Scenes.DefaultScene
{
    /// <summary>
    /// 缺省场景的资源ID
    /// </summary>
    public static class SceneResourceIDS
    {
        public const string SCENE_MESSAGE_USERNOTEXIST = "SCENE_MESSAGE_USERNOTEXIST";
        public const string SCENE_USER_NAME = "SCENE_USER_NAME";
        public const string SCENE_USER_PHONE = "SCENE_USER_PHONE";
        public const string SCENE_USER_CARDID = "SCENE_USER_CARDID";
        public const string SCENE_USER_BIRTHDATE = "SCENE_USER_BIRTHDATE";
        public const string SCENE_USER_ADDRESS = "SCENE_USER_ADDRESS";
        public const string SCENE_USER_GENDER = "SCENE_USER_GENDER";
        public const string SCENE_USER_GENDER_MAN = "SCENE_USER_GENDER_MAN";
        public const string SCENE_USER_GENDER_WOMAN = "SCENE_USER_GENDER_WOMAN";
    }
}
