# chats: alice
VAR AliceContact = true
VAR PatreonMode = false

=== routeAlice ===
= chat1
#chat: alice
Hello from alice. #sp: speaker
alicePrologue1_0 #ph: speaker
-> wait

= wait
#chat: alice
To be continued...
-> wait
