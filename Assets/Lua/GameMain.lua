-- Stand-in for the game's Lua scripts, which are not part of this code: it defines the globals
-- that XXMain reads and registers the handlers that XXMain and XXPlatformMgr call; each prints
-- what it gets.
function RecvIMChatMsgInfo(...) print("RecvIMChatMsgInfo", ...) end

function CCallLuaFunc(...) print("CCallLuaFunc", ...) end

function GetLuaValueByKey(...) print("GetLuaValueByKey", ...) end

for _, name in ipairs({ "OnBackground", "Exception", "RequestPremission" }) do
    CS.XXConst.luaFunction:set_Item(name, function(arg) print(name, arg) end)
end
