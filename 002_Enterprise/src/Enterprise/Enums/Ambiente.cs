/*
 * Runtime environment kinds; members take implicit values starting at zero.
 */
namespace Enterprise;
public enum Ambiente
{
    CONTAINER_LINUX,
    CONTAINER_WINDOWS_10_2019,
    CONTAINER_WINDOWS_2016,
    DLL,
    INDETERMINADO
}
