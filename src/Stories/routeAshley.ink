# chats: ashley
VAR AshleyContact = true
VAR PatreonMode = false

=== routeAshley ===
= chat1
#chat: ashley
Hello from ashley. #sp: speaker
routeashley0_0 #ph: speaker
-> wait

= wait
#chat: ashley
To be continued...
-> wait
